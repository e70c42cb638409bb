/*
 * Sets up NHibernate by hand against the PostgreSQL connection string and maps only the attributed
 * AuditedNote class. It recreates that table, saves one live note and one note with
 * DeletedTimestamp set, then reads both through a DALBase subclass. The reads run over an ordinary
 * session and then a stateless one, expecting the stamped row to stay hidden from GetByID and
 * GetAll.
 */
using System;
using CalviNor.BDManager;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Dialect;
using NHibernate.Driver;
using NHibernate.Mapping.Attributes;
using NHibernate.Tool.hbm2ddl;
using PT.FrameworkIntegration.DAL;
using Xunit;

namespace CalviNor.DAL.Tests
{
    /// <summary>No domain class is IAuditable: this test maps its own one.</summary>
    [Class(DynamicUpdate = true)]
    public class AuditedNote : IAuditable
    {
        [Id(Name = "ID")]
        [Generator(1, Class = "native")]
        public virtual long ID { get; set; }
        [Property]
        public virtual string Text { get; set; }
        [Property]
        public virtual DateTime? CreatedTimestamp { get; set; }
        [Property]
        public virtual DateTime? ModifiedTimestamp { get; set; }
        /// <summary>
        /// A non-null value here is what makes the "gone" row count as soft-deleted in the
        /// assertions below.
        /// </summary>
        [Property]
        public virtual DateTime? DeletedTimestamp { get; set; }
        [Property]
        public virtual string CreatedUser { get; set; }
        [Property]
        public virtual string ModifiedUser { get; set; }
        [Property]
        public virtual string DeletedUser { get; set; }
        /// <summary>
        /// Has no Property attribute, so it gets no column; it only answers true to the IAuditable
        /// contract.
        /// </summary>
        public virtual bool IsSoftDeletable { get { return true; } }
    }

    /// <summary>
    /// Adds nothing but the constructor, so the assertions exercise DALBase's own read methods.
    /// </summary>
    public class AuditedNoteDAL : DALBase<AuditedNote>
    {
        public AuditedNoteDAL(ISessionScope scope) : base(scope) { }
    }

    /// <summary>
    /// Joins the shared collection so xUnit does not run it alongside the other database tests,
    /// since it drops and recreates a table in the same database.
    /// </summary>
    [Collection("Database")]
    public class AuditableTests
    {
        [Fact]
        public void GetByIDHidesSoftDeletedRows()
        {
            Configuration cfg = new Configuration();
            // Dialect and driver are given as assembly-qualified type names, the form NHibernate's
            // string properties take.
            cfg.SetProperty(NHibernate.Cfg.Environment.Dialect, typeof(PostgreSQL83Dialect).AssemblyQualifiedName);
            cfg.SetProperty(NHibernate.Cfg.Environment.ConnectionDriver, typeof(NpgsqlDriver).AssemblyQualifiedName);
            cfg.SetProperty(NHibernate.Cfg.Environment.ConnectionString, BDManagerBaseClassNH.ConnectionString);
            // HbmSerializer turns the mapping attributes of this test assembly into hbm XML, so
            // AuditedNote needs no mapping file.
            cfg.AddInputStream(HbmSerializer.Default.Serialize(typeof(AuditedNote).Assembly));
            // Runs the drop-and-create script against the database without echoing it to the
            // console, giving an empty table each run.
            new SchemaExport(cfg).Create(false, true);
            ISessionFactory factory = cfg.BuildSessionFactory();

            object live, deleted;
            using (ISessionScope scope = new SessionScope(factory.OpenSession(), true))
            {
                // Save returns the generated identifier, kept as an object for the GetByID calls
                // below.
                live = scope.Session.Save(new AuditedNote { Text = "live" });
                deleted = scope.Session.Save(new AuditedNote { Text = "gone", DeletedTimestamp = DateTime.Now });
                scope.CommitAndClose();
            }
            using (ISessionScope scope = new SessionScope(factory.OpenSession(), false))
            {
                AuditedNoteDAL dal = new AuditedNoteDAL(scope);
                Assert.Equal("live", dal.GetByID(live).Text);
                // The overload taking a property name must hide the deleted row too.
                Assert.Null(dal.GetByID(deleted));
                Assert.Null(dal.GetByID(deleted, "Text"));
                // Two rows are stored, but only the live one is counted.
                Assert.Single(dal.GetAll());
            }
            // A scope over a stateless session: GetByID falls back to it.
            using (ISessionScope scope = new SessionScope(factory.OpenStatelessSession(), false))
            {
                AuditedNoteDAL dal = new AuditedNoteDAL(scope);
                Assert.Equal("live", dal.GetByID(live).Text);
                Assert.Null(dal.GetByID(deleted));
            }
        }
    }
}
