using System;
using CalviNor.BDManager;
using Npgsql;
using PT.FrameworkIntegration.DAL;
using Xunit;

namespace CalviNor.Shared.Business.DbTests
{
    public static class Database
    {
        private static bool schemaSet;

        /// <summary>
        /// The manager as the program gets it, over empty tables in a schema of their own, so
        /// other test assemblies resetting the database at the same time do not touch them.
        /// </summary>
        public static IBDManagerBaseClass Reset()
        {
            if (!schemaSet)
            {
                string connection = BDManagerBaseClassNH.ConnectionString;
                using (var npgsql = new NpgsqlConnection(connection))
                {
                    npgsql.Open();
                    new NpgsqlCommand("create schema if not exists sharedbusiness", npgsql).ExecuteNonQuery();
                }
                Environment.SetEnvironmentVariable(BDManagerBaseClassNH.ConnectionStringSetting, connection + ";Search Path=sharedbusiness");
                schemaSet = true;
            }
            BDManagerBaseClass.CompanyType = BDManagerBaseClass.CompanyTypes.ActionModulers;
            Assert.True(BDManagerBaseClass.Instance.ResetDatabase());
            return BDManagerBaseClass.Instance;
        }
    }
}
