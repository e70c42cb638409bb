/*
 * Declares the data-access contract for HistoryRecentEvent entities, adding a count-limited query
 * for recent events to IDALBase.
 */
#region Using Directives

using PT.FrameworkIntegration.DAL;
using System.Collections.Generic;
using CalviNor.Shared.Domain;
using CalviNor.Shared.DAL;

#endregion

namespace CalviNor.Shared.DAL
{
    public interface IHistoryRecentEventDAL
        : IDALBase<HistoryRecentEvent>
    {

        IList<HistoryRecentEvent> GetLastRecentEvents(int totalNumber);

    }
}
