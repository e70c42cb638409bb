// The program's own interface: the contract of the recent files DAL,
// which adds nothing to the DALBase operations.
using PT.FrameworkIntegration.DAL;
using CalviNor.Shared.Domain;

namespace CalviNor.Shared.DAL
{
    public interface IRecentFileDAL : IDALBase<RecentFile> { }
}
