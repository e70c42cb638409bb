/*
 * Declares lookups for Parameter entities by name or display name, plus sorted listings. GetByName
 * and GetByDisplayName return a single parameter, while the three sorted getters return lists.
 */
#region Using Directives

using PT.FrameworkIntegration.DAL;
using System.Collections.Generic;
using CalviNor.Shared.Domain;

#endregion

namespace CalviNor.Shared.DAL
{
    public interface IParameterDAL
        : IDALBase<Parameter>
    {

        Parameter GetByName(string Name);
        IList<Parameter> GetSorted();
        IList<Parameter> GetSortByName();

        IList<CalviNor.Shared.Domain.Parameter> GetSortByDisplayName();


        /// <summary>
        /// Get a parameter by DisplayName
        /// </summary>
        /// <returns>Shared.Domain.Parameter</returns>
        Parameter GetByDisplayName(string displayName);

 
    }
}
