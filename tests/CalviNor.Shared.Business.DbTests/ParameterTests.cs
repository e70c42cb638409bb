/*
 * Checks ParameterManager against a reset database. CheckParameterExistenceInDb adds a missing
 * parameter and afterwards finds it by name, with the same ID. AddParameterToDatabase stores a new
 * parameter but throws for one that is already stored. After Init, GetByName returns the stored
 * row. The manager is a shared instance, so Init and InitDefault run between the writing scope and
 * the reads.
 */
using System;
using CalviNor.Shared.DAL;
using CalviNor.Shared.Domain;
using PT.FrameworkIntegration.DAL;
using CalviNor.Tests;
using Xunit;

namespace CalviNor.Shared.Business.DbTests
{
    public class ParameterTests
    {
        [Fact]
        public void MissingParameterIsSavedOnceAndFoundAfterwards()
        {
            IBDManagerBaseClass db = TestDatabase.Reset("sharedbusiness");
            long id;
            using (ISessionScope scope = db.NewISessionScope(true))
            {
                // A missing parameter passed as an object is saved and returned with units m3/s,
                // and its DisplayName reads back as the name flow.
                Parameter flow = ParameterManager.Instance.CheckParameterExistenceInDb(scope, new Parameter("flow", "Caudal", "m3/s"));
                Assert.Equal("m3/s", flow.Units);
                Assert.Equal("flow", flow.DisplayName);
                id = flow.ID;
                // A lookup by name in the same scope returns the row just added, with the same ID.
                Assert.Equal(id, ParameterManager.Instance.CheckParameterExistenceInDb(scope, "flow").ID);
                // A name alone also creates a missing parameter, which makes three rows together
                // with flow and rain.
                ParameterManager.Instance.CheckParameterExistenceInDb(scope, "level");
                ParameterManager.Instance.AddParameterToDatabase(scope, new Parameter("rain", "Chuva", "mm"));
                scope.CommitAndClose();
            }
            ParameterManager.Instance.Init();
            ParameterManager.Instance.InitDefault();
            using (ISessionScope scope = db.NewISessionScope(false))
            {
                IParameterDAL dal = new SharedDAL(scope).Parameter;
                // Only the three parameters saved above are stored after Init and InitDefault.
                Assert.Equal(3, dal.GetAll().Count);
                Assert.Equal(id, dal.GetByName("flow").ID);
                // rain, stored through AddParameterToDatabase, keeps its second constructor
                // argument Chuva as DisplayName.
                Assert.Equal("Chuva", dal.GetByName("rain").DisplayName);
                Assert.Equal(id, ParameterManager.Instance.CheckParameterExistenceInDb(scope, "flow").ID);
                // Adding a parameter that already exists throws InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => ParameterManager.Instance.AddParameterToDatabase(scope, dal.GetByName("rain")));
            }
        }

        [Fact]
        public void GetByNameReturnsTheStoredParameterAfterInit()
        {
            IBDManagerBaseClass db = TestDatabase.Reset("sharedbusiness");
            using (ISessionScope scope = db.NewISessionScope(true))
            {
                scope.Save(new Parameter("Water Level", "Nivel", "m"));
                scope.CommitAndClose();
            }
            ParameterManager.Instance.Init();

            Parameter level = ParameterManager.Instance.GetByName("Water Level");
            // A nonzero ID shows that the parameter was loaded from the database and not newly
            // built.
            Assert.NotEqual(0L, level.ID);
            Assert.Equal("m", level.Units);
        }
    }
}
