/*
 * Reads HistoryRecentEvent rows through the scope's NHibernate session and returns the newest ones
 * first.
 */
using System.Collections.Generic;
using NHibernate.Criterion;
using CalviNor.Shared.Domain;
using PT.FrameworkIntegration.DAL;

namespace CalviNor.Shared.DAL
{
    public class HistoryRecentEventDAL : DALBase<HistoryRecentEvent>, IHistoryRecentEventDAL
    {
        public HistoryRecentEventDAL(ISessionScope sc) : base(sc) { }

        public IList<HistoryRecentEvent> GetLastRecentEvents(int totalNumber)
        {
            // Sorts all events by Date descending and caps the row count, so with totalNumber 10
            // and only 3 stored events the list holds those 3.
            return Scope.Session.CreateCriteria(typeof (HistoryRecentEvent))
                .AddOrder(Order.Desc("Date"))
                .SetMaxResults(totalNumber)
                .List<HistoryRecentEvent>();
        }
    }
}
