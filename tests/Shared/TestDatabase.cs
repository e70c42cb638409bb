using System;
using CalviNor.BDManager;
using Npgsql;
using PT.FrameworkIntegration.DAL;

namespace CalviNor.Tests
{
    public static class TestDatabase
    {
        /// <summary>
        /// The manager as the program gets it, over empty tables in a schema of their own, so
        /// other test assemblies resetting the database do not touch them.
        /// </summary>
        public static IBDManagerBaseClass Reset(string schema)
        {
            string connection = BDManagerBaseClassNH.ConnectionString;
            if (!connection.Contains("Search Path="))
            {
                using (var npgsql = new NpgsqlConnection(connection))
                {
                    npgsql.Open();
                    new NpgsqlCommand("create schema if not exists " + schema, npgsql).ExecuteNonQuery();
                }
                Environment.SetEnvironmentVariable(BDManagerBaseClassNH.ConnectionStringSetting, connection + ";Search Path=" + schema);
            }
            BDManagerBaseClass.CompanyType = BDManagerBaseClass.CompanyTypes.ActionModulers;
            if (!BDManagerBaseClass.Instance.ResetDatabase())
                throw new InvalidOperationException("ResetDatabase failed");
            return BDManagerBaseClass.Instance;
        }
    }
}
