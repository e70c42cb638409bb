using PT.FrameworkIntegration.DAL;
using Xunit;

namespace CalviNor.DAL.Tests
{
    /// <summary>The tests share one PostgreSQL database, so they run one after another.</summary>
    [CollectionDefinition("Database")]
    public class DatabaseCollection
    {
    }

    public static class Database
    {
        /// <summary>The manager as the program gets it, over an empty schema.</summary>
        public static IBDManagerBaseClass Reset()
        {
            BDManagerBaseClass.CompanyType = BDManagerBaseClass.CompanyTypes.ActionModulers;
            Assert.True(BDManagerBaseClass.Instance.ResetDatabase());
            return BDManagerBaseClass.Instance;
        }
    }
}
