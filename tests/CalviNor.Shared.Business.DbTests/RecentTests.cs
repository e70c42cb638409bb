/*
 * Checks the recent-events log and the recent-files list, both of which persist to the database
 * and raise change events. Handlers are attached inside try and removed in finally because
 * NewEventAdded is static and the file manager is a shared instance, so a handler left attached
 * would keep counting in later tests.
 */
using System;
using System.Linq;
using CalviNor.Shared.DAL;
using CalviNor.Shared.Domain;
using PT.FrameworkIntegration.DAL;
using CalviNor.Tests;
using Xunit;

namespace CalviNor.Shared.Business.DbTests
{
    public class RecentTests
    {
        [Fact]
        public void LoggedEventIsStoredAndAnnounced()
        {
            IBDManagerBaseClass db = TestDatabase.Reset("sharedbusiness");
            int raised = 0;
            EventHandler count = (s, e) => raised++;
            // 5000 characters; the final check expects only the first 3999 to be stored.
            string first = new string('x', 5000);
            RecentEventsManager.NewEventAdded += count;
            try
            {
                // The overload without a scope stores the event by itself; the second overload
                // writes through the caller's scope, which is then committed.
                RecentEventsManager.LogEvent(first);
                using (ISessionScope scope = db.NewISessionScope(true))
                {
                    RecentEventsManager.LogEvent(scope, "second");
                    scope.CommitAndClose();
                }
            }
            finally
            {
                RecentEventsManager.NewEventAdded -= count;
            }
            // One event per LogEvent call, whichever overload is used.
            Assert.Equal(2, raised);
            using (ISessionScope scope = db.NewISessionScope(false))
                Assert.Equal(new[] { first.Substring(0, 3999), "second" }, new SharedDAL(scope).HistoryRecentEvent.GetAll().OrderBy(e => e.ID).Select(e => e.Description));
        }

        [Fact]
        public void RecentFilesAreListedByTypeNewestFirstAndRemoved()
        {
            IBDManagerBaseClass db = TestDatabase.Reset("sharedbusiness");
            RecentFileManager files = RecentFileManager.Instance;
            int changes = 0;
            EventHandler<EventArgs> count = (s, e) => changes++;
            files.RecentFileListChanged += count;
            try
            {
                files.ClearAllRecentFiles();
                files.AddFile("/data/a.hdf5", FileTypes.HDFFile, FileSubTypes.HDFGridData);
                files.AddFile("/data/b.hdf5", FileTypes.HDFFile, FileSubTypes.HDFParticle);
                files.AddFile("/data/grid.dat", FileTypes.GridDataFile, FileSubTypes.None);
                // The same path in upper case with another type adds no row: the database still
                // holds three, and a.hdf5 stays listed as an HDF file, ahead of b.hdf5.
                files.AddFile("/DATA/A.HDF5", FileTypes.XYZFile, FileSubTypes.None);

                Assert.Equal(new[] { "/data/a.hdf5", "/data/b.hdf5" }, files.GetFilesByType(FileTypes.HDFFile).Select(f => f.FullPath));
                Assert.Equal("/data/b.hdf5", files.GetFilesByTypeAndSubType(FileTypes.HDFFile, FileSubTypes.HDFParticle).Single().FullPath);
                // The array overload returns files of any listed type: two HDF files plus one grid
                // file.
                Assert.Equal(3, files.GetFilesByType(new[] { FileTypes.HDFFile, FileTypes.GridDataFile }).Count);
                using (ISessionScope scope = db.NewISessionScope(false))
                    Assert.Equal(3, new SharedDAL(scope).RecentFile.GetAll().Count);

                // Removal drops the entry from both the in-memory list and the database.
                files.RemoveFile(files.GetFilesByType(FileTypes.GridDataFile).Single());
                Assert.Empty(files.GetFilesByType(FileTypes.GridDataFile));
                using (ISessionScope scope = db.NewISessionScope(false))
                    Assert.Equal(2, new SharedDAL(scope).RecentFile.GetAll().Count);

                files.ClearAllRecentFiles();
                Assert.Empty(files.GetFilesByType(FileTypes.HDFFile));
                using (ISessionScope scope = db.NewISessionScope(false))
                    Assert.Empty(new SharedDAL(scope).RecentFile.GetAll());
            }
            finally
            {
                files.RecentFileListChanged -= count;
            }
            // Two clears, four adds including the repeated path, and one removal: 2 + 4 + 1 = 7
            // notifications.
            Assert.Equal(7, changes);
        }
    }
}
