// The program's own interface: the contract of the online demo files DAL,
// which adds nothing to the DALBase operations.
using PT.FrameworkIntegration.DAL;
using CalviNor.Shared.Domain;

namespace CalviNor.Shared.DAL
{
    public interface IOnlineDemoFileDal : IDALBase<OnlineDemoFile> { }
}
