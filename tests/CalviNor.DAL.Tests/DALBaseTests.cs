/*
 * Resets the shared database and saves three Parameter rows, one in m3/s and two in m. It then
 * reads them back through SharedDAL's Parameter DAL with each query form DALBase offers: by id,
 * all rows, by example, by custom query text and through LINQ.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CalviNor.Shared.DAL;
using CalviNor.Shared.Domain;
using PT.FrameworkIntegration.DAL;
using Xunit;

namespace CalviNor.DAL.Tests
{
    [Collection("Database")]
    public class DALBaseTests
    {
        [Fact]
        public void ReadsByIdAllExampleAndCustomQuery()
        {
            IBDManagerBaseClass manager = Database.Reset();
            long id;
            using (ISessionScope scope = manager.NewISessionScope(true))
            {
                Parameter flow = new Parameter { Name = "Flow", DisplayName = "Caudal", Units = "m3/s" };
                scope.Save(flow);
                scope.Save(new Parameter { Name = "Level", DisplayName = "Altura", Units = "m" });
                scope.Save(new Parameter { Name = "Depth", DisplayName = "Fundo", Units = "m" });
                scope.CommitAndClose();
                id = flow.ID;
            }
            using (ISessionScope scope = manager.NewISessionScope(false))
            {
                IParameterDAL dal = new SharedDAL(scope).Parameter;
                Assert.Equal("Flow", dal.GetByID(id).Name);
                // No row has this id, and GetByID gives null rather than throwing.
                Assert.Null(dal.GetByID(id + 100));
                Assert.Equal(3, dal.GetAll().Count);
                // Only Units is set in the example, so the two rows in m match; the names are
                // sorted because the result order is not relied on.
                Assert.Equal(new[] { "Depth", "Level" }, dal.GetByExample(new Parameter { Units = "m" }).Select(p => p.Name).OrderBy(n => n));
                // With Units in the exclusion list the example filters on nothing, so all 3 rows
                // come back.
                Assert.Equal(3, dal.GetByExample(new Parameter { Units = "m" }, new List<string> { "Units" }).Count);
                // The text is appended to the query; with 1 and 5 the test expects both m rows,
                // Depth then Level.
                Assert.Equal(new[] { "Depth", "Level" }, dal.GetAllWithCustomQuery(" where Units = 'm' order by Name", 1, 5).Select(p => p.Name));
                // No match gives null, not an empty list.
                Assert.Null(dal.GetAllWithCustomQuery(" where Units = 'km'"));
                // A property the entity lacks surfaces as System.Data.DataException.
                Assert.Throws<DataException>(() => dal.GetAllWithCustomQuery(" where NoSuchProperty = 1"));
                Assert.Equal(2, dal.GetAllQueryable().Count(p => p.Units == "m"));
            }
        }
    }
}
