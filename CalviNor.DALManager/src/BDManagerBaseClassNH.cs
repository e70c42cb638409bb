// The program's own DAL manager: BDManagerBaseClass loads it from
// CalviNor.DALManager.dll when CompanyType is ActionModulers. It builds one NHibernate session factory
// for PostgreSQL (Npgsql) from the connection-string setting, mapping the domain assemblies found
// beside it through the mapping attributes.
using System;
using System.Collections.Generic;
using ConfigurationManager = System.Configuration.ConfigurationManager;
using ConnectionStringSettings = System.Configuration.ConnectionStringSettings;
using System.IO;
using System.Linq;
using System.Reflection;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Dialect;
using NHibernate.Driver;
using NHibernate.Engine;
using NHibernate.Mapping.Attributes;
using NHibernate.Tool.hbm2ddl;
using PT.FrameworkIntegration.DAL;

namespace CalviNor.BDManager
{
    /// <summary>
    /// Reads the connection string from the environment or the .config, builds a PostgreSQL
    /// NHibernate configuration whose mappings are serialized from the domain assemblies found on
    /// disk, and lazily creates one session factory that every session scope and query here shares.
    /// Named scopes are tracked in a dictionary whose lock also guards factory creation.
    /// ResetDatabase rebuilds the schema and the dbversion table, which GetDBVersion,
    /// ValidateDBVersion and UpdateDBToVersion then read and append to. The protected constructor
    /// means instances come only from a derived class or through reflection.
    /// </summary>
    public class BDManagerBaseClassNH : IBDManagerBaseClass
    {
        /// <summary>
        /// Name of the connection string: an environment variable, else a connectionStrings entry or
        /// an appSettings key of the host's .config.
        /// </summary>
        public const string ConnectionStringSetting = "CALVINOR_DB";

        /// <summary>
        /// Listed among the domain assemblies and also matched by ResetDatabase, which keeps these
        /// tables out of the drop-and-create.
        /// </summary>
        private const string GeoFeaturesAssembly = "CalviNor.GeographicFeatures.Domain";

        private static readonly string[] DomainAssemblyNames =
        {
            "CalviNor.Shared.Domain", "CalviNor.LogicalTests.Domain", "CalviNor.HydraulicStructures.Domain", GeoFeaturesAssembly
        };

        /// <summary>
        /// Besides the named scopes, this is the lock object for creating sessionFactory. Entries
        /// stay after disposal and are overwritten when a scope of the same name opens again.
        /// </summary>
        private readonly Dictionary<string, SessionScope> namedScopes = new Dictionary<string, SessionScope>();
        private ISessionFactory sessionFactory;

        protected BDManagerBaseClassNH()
        {
        }

        /// <summary>
        /// Read on each BuildConfiguration call, so ResetDatabase picks up a changed value, while
        /// an already built factory keeps the one it had.
        /// </summary>
        public static string ConnectionString
        {
            get
            {
                string value = System.Environment.GetEnvironmentVariable(ConnectionStringSetting);
                // An empty environment variable counts as unset and falls through to the .config.
                if (string.IsNullOrEmpty(value))
                {
                    ConnectionStringSettings entry = ConfigurationManager.ConnectionStrings[ConnectionStringSetting];
                    // A connectionStrings entry wins over appSettings, even when its string is
                    // empty, and then the exception below is thrown.
                    value = entry != null ? entry.ConnectionString : ConfigurationManager.AppSettings[ConnectionStringSetting];
                }
                if (string.IsNullOrEmpty(value))
                    throw new DALManagerException(DALManagerException.ExceptionTypes.BAD_INITIALIZATION,
                        "No connection string: set " + ConnectionStringSetting + " in the environment or the application's .config");
                return value;
            }
        }

        /// <summary>
        /// The domain assemblies present in the folder BDManagerBaseClass loads this assembly from,
        /// loaded by name so that they are the same assemblies the program uses.
        /// </summary>
        private static List<Assembly> DomainAssemblies()
        {
            // RelativeSearchPath is the private bin path when one is set. Only the file's presence
            // is checked here, and Assembly.Load then resolves the name by normal probing.
            string directory = AppDomain.CurrentDomain.RelativeSearchPath;
            if (string.IsNullOrEmpty(directory))
                directory = AppDomain.CurrentDomain.BaseDirectory;
            // A missing dll is skipped without error, and its classes are simply left unmapped.
            return DomainAssemblyNames
                .Where(name => File.Exists(Path.Combine(directory, name + ".dll")))
                .Select(name => Assembly.Load(name))
                .ToList();
        }

        private static Configuration BuildConfiguration(IEnumerable<Assembly> assemblies)
        {
            Configuration cfg = new Configuration();
            cfg.SetProperty(NHibernate.Cfg.Environment.Dialect, typeof(PostgreSQL83Dialect).AssemblyQualifiedName);
            cfg.SetProperty(NHibernate.Cfg.Environment.ConnectionDriver, typeof(NpgsqlDriver).AssemblyQualifiedName);
            cfg.SetProperty(NHibernate.Cfg.Environment.ConnectionString, ConnectionString);
            foreach (Assembly assembly in assemblies)
                cfg.AddInputStream(HbmSerializer.Default.Serialize(assembly));
            return cfg;
        }

        public ISessionFactory GetSessionFactory()
        {
            // The lock makes concurrent first calls build the factory once.
            lock (namedScopes)
            {
                if (sessionFactory == null)
                    sessionFactory = BuildConfiguration(DomainAssemblies()).BuildSessionFactory();
                return sessionFactory;
            }
        }

        private Dialect Dialect
        {
            // Calling this builds the factory if needed. The checks below use 'is', so subclasses
            // match too: PostgreSQL83Dialect, set in BuildConfiguration, derives from
            // PostgreSQLDialect.
            get { return ((ISessionFactoryImplementor)GetSessionFactory()).Dialect; }
        }

        public bool IsSQLLite
        {
            get { return Dialect is SQLiteDialect; }
        }

        public bool IsSqlServer
        {
            get { return Dialect is MsSql2000Dialect; }
        }

        public bool IsPgSqlServer
        {
            get { return Dialect is PostgreSQLDialect; }
        }

        public ISessionScope NewISessionScope()
        {
            return NewISessionScope(true);
        }

        public ISessionScope NewISessionScope(bool useTransaction)
        {
            // Each call opens a new session, and the scope is not tracked, so any number may be
            // open.
            return new SessionScope(GetSessionFactory().OpenSession(), useTransaction);
        }

        /// <summary>
        /// A scope known by its name: a second one of the same name can be had only once the first is disposed.
        /// </summary>
        public ISessionScope NewNamedISessionScope(string name, bool useTransaction = true)
        {
            // A null or empty name gives an untracked scope with no uniqueness check.
            if (string.IsNullOrEmpty(name))
                return NewISessionScope(useTransaction);
            lock (namedScopes)
            {
                SessionScope open;
                // The check and the insert share one lock, so two threads cannot both open the
                // same name. GetSessionFactory takes the same lock again, which is allowed because
                // Monitor is reentrant.
                if (namedScopes.TryGetValue(name, out open) && !open.IsDisposed)
                    throw new DALManagerException(DALManagerException.ExceptionTypes.SESSION_SCOPE_ALREADY_CREATED,
                        "Session scope '" + name + "' is already open");
                SessionScope scope = new SessionScope(GetSessionFactory().OpenSession(), useTransaction) { Name = name };
                namedScopes[name] = scope;
                return scope;
            }
        }

        public bool ResetDatabase()
        {
            return ResetDatabase(false);
        }

        /// <summary>
        /// Drops and creates the tables of every mapped class and the dbversion table. The tables of
        /// the geographic features are dropped when dropGeoFeatures is set, else kept (created when missing).
        /// </summary>
        public bool ResetDatabase(bool dropGeoFeatures)
        {
            List<Assembly> assemblies = DomainAssemblies();
            SchemaExport export = new SchemaExport(BuildConfiguration(assemblies.Where(a => a.GetName().Name != GeoFeaturesAssembly)));
            // Create(false, true) runs the drop and create against the database without echoing
            // the script.
            export.Create(false, true);
            // When the geographic dll is absent, this configuration has no mappings, and the drop
            // or update does nothing.
            Configuration geo = BuildConfiguration(assemblies.Where(a => a.GetName().Name == GeoFeaturesAssembly));
            if (dropGeoFeatures)
                new SchemaExport(geo).Drop(false, true);
            else
                new SchemaUpdate(geo).Execute(false, true);

            using (ISession session = GetSessionFactory().OpenSession())
            {
                // dbversion is not mapped, so it is handled with raw SQL. Recreating it clears the
                // version history, and GetDBVersion returns null until UpdateDBToVersion writes a
                // row.
                session.CreateSQLQuery("drop table if exists dbversion").ExecuteUpdate();
                session.CreateSQLQuery("create table dbversion (id serial primary key, major varchar(20) not null, minor varchar(20) not null, revision varchar(20) not null)").ExecuteUpdate();
            }
            return true;
        }

        /// <summary>The last version written to dbversion; null when there is none.</summary>
        public Version GetDBVersion()
        {
            using (ISession session = GetSessionFactory().OpenSession())
            {
                // The highest serial id is the latest row written.
                object[] row = session.CreateSQLQuery("select major, minor, revision from dbversion order by id desc")
                    .SetMaxResults(1).List<object[]>().FirstOrDefault();
                if (row == null)
                    return null;
                // The columns are varchar, so text that is not an integer throws FormatException.
                // For example, the row "2","1","0" gives 2.1.0.
                return new Version(int.Parse((string)row[0]), int.Parse((string)row[1]), int.Parse((string)row[2]));
            }
        }

        public bool ValidateDBVersion(string major, string minor, string revision)
        {
            // Version.Equals(null) is false, so an empty dbversion table fails validation. Both
            // versions have three parts, so their unset Revision (-1) matches.
            return new Version(int.Parse(major), int.Parse(minor), int.Parse(revision)).Equals(GetDBVersion());
        }

        public void UpdateDBToVersion(string Major, string Minor, string Revision)
        {
            using (ISession session = GetSessionFactory().OpenSession())
            {
                // The values are bound as parameters. Each call appends a row, and GetDBVersion
                // reads the newest one by id.
                session.CreateSQLQuery("insert into dbversion (major, minor, revision) values (:major, :minor, :revision)")
                    .SetString("major", Major).SetString("minor", Minor).SetString("revision", Revision)
                    .ExecuteUpdate();
            }
        }
    }
}
