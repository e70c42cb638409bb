// The program's own ISessionScope: one NHibernate session (stateful
// or stateless) with an optional transaction. A scope without a transaction flushes on Dispose,
// since its callers save and never commit; an uncommitted transaction is rolled back on Dispose.
using System;
using System.Reflection;
using NHibernate;

namespace PT.FrameworkIntegration.DAL
{
    /// <summary>
    /// Each constructor sets only one of Session or StatelessSession. Clear, Contains, Evict,
    /// Merge, SaveOrUpdate, Flush, IsDirty and the other members that call only Session need a
    /// scope built over an ISession. Save, Update, Delete, Refresh and SetBatchSize branch to the
    /// stateless session.
    /// </summary>
    public class SessionScope : ISessionScope
    {
        private readonly bool useTransaction;
        private ITransaction transaction;

        public SessionScope(ISession session, bool useTransaction)
        {
            Session = session;
            this.useTransaction = useTransaction;
            // The transaction opens as soon as the scope is built, so callers with useTransaction
            // true already work inside one.
            BeginTransaction();
        }

        public SessionScope(IStatelessSession statelessSession, bool useTransaction)
        {
            StatelessSession = statelessSession;
            this.useTransaction = useTransaction;
            BeginTransaction();
        }

        /// <summary>Name given by NewNamedISessionScope; null for an unnamed scope.</summary>
        public string Name { get; set; }

        public bool IsDisposed { get; private set; }

        public ISession Session { get; set; }

        public IStatelessSession StatelessSession { get; set; }

        private void BeginTransaction()
        {
            if (!useTransaction)
                return;
            // When both sessions are set, the stateful one is used.
            transaction = Session != null ? Session.BeginTransaction() : StatelessSession.BeginTransaction();
        }

        public void AbortTransaction()
        {
            // The IsActive check makes a rollback after a commit, or a second rollback, do
            // nothing.
            if (transaction != null && transaction.IsActive)
                transaction.Rollback();
        }

        public void Clear()
        {
            Session.Clear();
        }

        public void CloseSession()
        {
            if (transaction != null)
            {
                transaction.Dispose();
                // Setting the field to null makes any later Commit fall back to a flush and makes
                // AbortTransaction do nothing.
                transaction = null;
            }
            if (Session != null && Session.IsOpen)
                Session.Close();
            if (StatelessSession != null && StatelessSession.IsOpen)
                StatelessSession.Close();
        }

        public void CommitAndClose()
        {
            Commit();
            CloseSession();
        }

        public void CommitWithoutClose()
        {
            Commit();
            // A new transaction is opened so the scope keeps its mode after the commit. Without
            // useTransaction, BeginTransaction returns at once and the commit was only a flush.
            BeginTransaction();
        }

        private void Commit()
        {
            // A stateless session has no first-level cache, so with no active transaction it has
            // nothing to flush and nothing happens.
            if (transaction != null && transaction.IsActive)
                transaction.Commit();
            else if (Session != null)
                Session.Flush();
        }

        public void RollbackAndClose()
        {
            AbortTransaction();
            CloseSession();
        }

        public void RollbackWithoutClose()
        {
            AbortTransaction();
            BeginTransaction();
        }

        public bool Contains(object obj)
        {
            return Session.Contains(obj);
        }

        public void Delete(object obj)
        {
            if (Session != null)
                Session.Delete(obj);
            else
                StatelessSession.Delete(obj);
        }

        public void DisableAutoFlush()
        {
            Session.FlushMode = FlushMode.Manual;
        }

        public void Disconnect(object obj)
        {
            Session.Disconnect();
        }

        public void Reconnect(object obj)
        {
            Session.Reconnect();
        }

        public void Evict(object obj)
        {
            Session.Evict(obj);
        }

        public void Flush()
        {
            Session.Flush();
        }

        public void InitializeLazyProperties(object obj)
        {
            NHibernateUtil.Initialize(obj);
            // The walk goes one level deep. Each readable, non-indexed property value, including
            // proxies and lazy collections, is initialized, but objects inside those values are
            // not. GetClass gives the real entity class behind a proxy.
            foreach (PropertyInfo property in NHibernateUtil.GetClass(obj).GetProperties())
            {
                if (property.CanRead && property.GetIndexParameters().Length == 0)
                    NHibernateUtil.Initialize(property.GetValue(obj, null));
            }
        }

        public void InitializeLazyProperty(object instance, string propertyName)
        {
            NHibernateUtil.Initialize(NHibernateUtil.GetClass(instance).GetProperty(propertyName).GetValue(instance, null));
        }

        public object IntializeProxyObject(object val)
        {
            NHibernateUtil.Initialize(val);
            // After initialization, Unproxy returns the loaded implementation in place of the
            // proxy. This call needs the stateful Session.
            return Session.GetSessionImplementation().PersistenceContext.Unproxy(val);
        }

        public bool IsDirty()
        {
            return Session.IsDirty();
        }

        public void LockObject(object obj)
        {
            // LockMode.None reattaches a detached, unmodified object to the session without a
            // version check or a SQL lock.
            Session.Lock(obj, LockMode.None);
        }

        public object Refresh(object obj)
        {
            if (Session != null)
                Session.Refresh(obj);
            else
                StatelessSession.Refresh(obj);
            // The same instance is returned, with its state reloaded in place.
            return obj;
        }

        public void Save(object obj)
        {
            if (Session != null)
                Session.Save(obj);
            else
                StatelessSession.Insert(obj);
        }

        public object Merge(object obj)
        {
            return Session.Merge(obj);
        }

        public void SaveOrUpdate(object obj)
        {
            Session.SaveOrUpdate(obj);
        }

        public void Update(object obj)
        {
            if (Session != null)
                Session.Update(obj);
            else
                StatelessSession.Update(obj);
        }

        public void SetBatchSize(int size)
        {
            if (Session != null)
                Session.SetBatchSize(size);
            else
                StatelessSession.SetBatchSize(size);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose(bool disposing)
        {
            // The IsDisposed guard makes a second Dispose return at once.
            if (IsDisposed || !disposing)
                return;
            IsDisposed = true;
            try
            {
                // If this flush throws, the finally block still closes the session, and the
                // exception then propagates to the caller.
                if (!useTransaction && Session != null && Session.IsOpen)
                    Session.Flush();
            }
            finally
            {
                CloseSession();
            }
        }
    }
}
