/*
 * Wraps an NHibernate unit of work, exposing a stateful Session or a StatelessSession together
 * with transaction commit and rollback and per-object session operations; it is disposable, so
 * callers can release it with using.
 */
using NHibernate;
using System;

namespace PT.FrameworkIntegration.DAL
{
    public interface ISessionScope : IDisposable
    {
        void AbortTransaction();
        void Clear();
        void CloseSession();
        void CommitAndClose();
        void CommitWithoutClose();
        bool Contains(Object obj);
        void Delete(object obj);
        void DisableAutoFlush();
        void Disconnect(object obj);
        void Dispose(bool disposing);
        void Evict(object obj);
        void Flush();
        void InitializeLazyProperties(object obj);
        void InitializeLazyProperty(object instance, string propertyName);
        object IntializeProxyObject(object val);
        bool IsDirty();
        void LockObject(object obj);
        void Reconnect(object obj);
        object Refresh(object obj);
        void RollbackAndClose();
        void RollbackWithoutClose();
        void Save(object obj);
        object Merge(object obj);
        void SaveOrUpdate(object obj);
        /// <summary>
        /// Only the single-argument GetByID in DALBase falls back to StatelessSession when Session
        /// is null; the other reads need Session.
        /// </summary>
        ISession Session { get; set; }
        IStatelessSession StatelessSession { get; set; }
        void Update(object obj);

        void SetBatchSize(int size);
    }
}
