using CalviNor.Shared.DAL;
using CalviNor.Shared.Domain;
using PT.FrameworkIntegration.DAL;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalviNor.Shared.Business
{
	/// <summary>
	/// Keeps a cached list of recently used files, loaded once from the database when the single
	/// instance is built. The queries filter that cache and sort the newest access first. AddFile,
	/// RemoveFile and ClearAllRecentFiles update both the cache and the database, each in its own
	/// session. They then raise RecentFileListChanged.
	/// </summary>
	public sealed class RecentFileManager
	{
		private static RecentFileManager _instance;

		private IList<RecentFile> recentFiles;

		public event EventHandler<EventArgs> RecentFileListChanged;

		public RecentFileManager()
		{
			// The constructor is public but refuses to run once an instance exists. The first
			// construction registers itself as the instance.
			if (RecentFileManager._instance != null)
			{
				throw new Exception("This is a Singleton, use Instance instead...");
			}
			using (ISessionScope sessionScope = BDManagerBaseClass.Instance.NewISessionScope(false))
			{
				ISharedDAL sharedDAL = new SharedDAL(sessionScope);
				this.recentFiles = sharedDAL.RecentFile.GetAll();
			}
			if (this.RecentFileListChanged != null)
			{
				this.RecentFileListChanged(this, new EventArgs());
			}
			RecentFileManager._instance = this;
		}

		public static RecentFileManager Instance
		{
			get
			{
				if (RecentFileManager._instance == null)
				{
					RecentFileManager._instance = new RecentFileManager();
				}
				return RecentFileManager._instance;
			}
		}

		public IList<RecentFile> GetFilesByType(FileTypes fileType)
		{
			// Sorted by LastAccessTime descending, so the most recently used file comes first.
			return (from x in this.recentFiles
			where x.FileType == fileType
			orderby x.LastAccessTime descending
			select x).ToList<RecentFile>();
		}

		public IList<RecentFile> GetFilesByType(IList<FileTypes> fileTypes)
		{
			return (from x in this.recentFiles
			where fileTypes.Contains(x.FileType)
			orderby x.LastAccessTime descending
			select x).ToList<RecentFile>();
		}

		public IList<RecentFile> GetFilesByTypeAndSubType(FileTypes fileType, FileSubTypes fileSubType)
		{
			return (from x in this.recentFiles
			where x.FileType == fileType && x.FileSubType == fileSubType
			orderby x.LastAccessTime descending
			select x).ToList<RecentFile>();
		}

		public void AddFile(string path, FileTypes fileType, FileSubTypes subType)
		{
			// Paths match case-insensitively, so "C:\A.txt" and "c:\a.txt" are one entry. An
			// existing entry keeps its original type and subtype and only gets a new access time.
			// SingleOrDefault throws if the cache holds two entries that differ only by case.
			RecentFile recentFile = (from x in this.recentFiles
			where x.FullPath.ToLower() == path.ToLower()
			select x).SingleOrDefault<RecentFile>();
			if (recentFile == null)
			{
				recentFile = new RecentFile(path, fileType, subType);
				this.recentFiles.Add(recentFile);
			}
			recentFile.LastAccessTime = DateTime.Now;
			using (ISessionScope sessionScope = BDManagerBaseClass.Instance.NewISessionScope(false))
			{
				sessionScope.SaveOrUpdate(recentFile);
			}
			if (this.RecentFileListChanged != null)
			{
				this.RecentFileListChanged(this, new EventArgs());
			}
		}

		public void ClearAllRecentFiles()
		{
			using (ISessionScope sessionScope = BDManagerBaseClass.Instance.NewISessionScope(false))
			{
				ISharedDAL sharedDAL = new SharedDAL(sessionScope);
				// Deletes every stored RecentFile, read fresh from the database rather than from
				// the cache.
				foreach (RecentFile current in sharedDAL.RecentFile.GetAll())
				{
					sessionScope.Delete(current);
				}
			}
			this.recentFiles.Clear();
			if (this.RecentFileListChanged != null)
			{
				this.RecentFileListChanged(this, new EventArgs());
			}
		}

		public void RemoveFile(RecentFile recentFile)
		{
			if (this.recentFiles.Any((RecentFile x) => x.Equals(recentFile)))
			{
				this.recentFiles.Remove(recentFile);
			}
			// The delete is issued whether or not the file was in the cache.
			using (ISessionScope sessionScope = BDManagerBaseClass.Instance.NewISessionScope(false))
			{
				sessionScope.Delete(recentFile);
			}
			if (this.RecentFileListChanged != null)
			{
				this.RecentFileListChanged(this, new EventArgs());
			}
		}
	}
}
