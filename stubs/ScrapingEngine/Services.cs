// Stand-ins for the scraping engine's service types (not the product's code). DSAPI's storage
// object carries IService and pData across the IPC channel; nothing reads their members.
// UpdateService.DoUpdate updates nothing: the engine's update server can't be had here.
namespace Melralia.BizOn.Scraping.Interface
{
    public interface IService
    {
    }
}

namespace Melralia.BizOn.Scraping.SendDataCLS
{
    [System.Serializable]
    public class pData
    {
    }
}

namespace Melralia.BizOn.Scraping.UpdateService
{
    public class UpdateService
    {
        /// <summary>{document no, dat file, service name, ""}; returns whether anything was updated.</summary>
        public bool DoUpdate(string[] args)
        {
            return false;
        }
    }
}
