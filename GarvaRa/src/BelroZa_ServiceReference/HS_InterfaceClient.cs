using System.ServiceModel;
using System.Threading.Tasks;

namespace GarvaRa.BelroZa_ServiceReference
{
    /// <summary>
    /// WCF client of the service, with the operations GardeLin calls; its endpoint is in App.config.
    /// </summary>
    public class HS_InterfaceClient : ClientBase<IHS_Interface>
    {
        public Task<string> LoginAsync(string license)
        {
            return Channel.LoginAsync(license);
        }

        public Task<string> GetComputerAsync(string id_computer)
        {
            return Channel.GetComputerAsync(id_computer);
        }

        public Task<string> PostComputerAsync()
        {
            return Channel.PostComputerAsync();
        }

        public Task<string> GetWorkgroupAsync(string id_workgroup)
        {
            return Channel.GetWorkgroupAsync(id_workgroup);
        }

        public Task<string> PutComputerInWgAsync(string wg_name, string first_registration)
        {
            return Channel.PutComputerInWgAsync(wg_name, first_registration);
        }

        public Task PTaskAsync()
        {
            return Channel.PTaskAsync();
        }

        public Task<string> RTMessageAsync(string message)
        {
            return Channel.RTMessageAsync(message);
        }

        public void RTM(string message)
        {
            Channel.RTM(message);
        }
    }
}
