using System;
using System.ServiceModel;
using System.Threading.Tasks;
using BelroZa_ConsoleGUI;
using GarvaRa.BelroZa_ServiceReference;

namespace GarvaRa.Methods
{
    /// <summary>
    /// The registration steps, each through the service; they return the texts the Register
    /// button's switches expect.
    /// </summary>
    public class RegisterPC
    {
        /// <summary>
        /// "OK" when the console accepts the licence, "ERR" when the service cannot be reached,
        /// else the service's answer (SERVICE_EXCEPTION, NotFound, BadRequest...).
        /// </summary>
        public static async Task<string> LicenseLogin(string license)
        {
            try
            {
                using (var client = new HS_InterfaceClient())
                {
                    return await client.LoginAsync(license);
                }
            }
            catch (CommunicationException ex)
            {
                Utilities.log("Login: service not reached: " + ex.Message);
                return "ERR";
            }
            catch (TimeoutException ex)
            {
                Utilities.log("Login: service not reached: " + ex.Message);
                return "ERR";
            }
        }

        /// <summary>
        /// A licence (at most 32 characters, as its box allows) and a workgroup name (at most 255)
        /// must both be given.
        /// </summary>
        public static bool CheckLicense_WG(string license, string wg_name)
        {
            return !string.IsNullOrWhiteSpace(license) && license.Trim().Length <= 32
                && !string.IsNullOrWhiteSpace(wg_name) && wg_name.Trim().Length <= 255;
        }

        /// <summary>
        /// Puts the PC in the workgroup: Created when the console had to create it, OK when it
        /// existed, NotFound when it is inactive.
        /// </summary>
        public static async Task<string> WorkgroupLink(string wg_name)
        {
            try
            {
                using (var client = new HS_InterfaceClient())
                {
                    return await client.PutComputerInWgAsync(wg_name, varglobal.IsRegistered == "YES" ? "0" : "1");
                }
            }
            catch (Exception ex)
            {
                Utilities.log("Workgroup link failed: " + ex.Message);
                return "ERR";
            }
        }

        /// <summary>
        /// Registers the PC: Created or OK, MachineError when its machine guid or MAC address is
        /// missing from the settings.
        /// </summary>
        public static async Task<string> Register()
        {
            if (varglobal.ini.IniReadValue("SETTINGS", "machine_guid", "") == "" || varglobal.ini.IniReadValue("SETTINGS", "mac_address", "") == "")
            {
                return "MachineError";
            }
            try
            {
                using (var client = new HS_InterfaceClient())
                {
                    return await client.PostComputerAsync();
                }
            }
            catch (Exception ex)
            {
                Utilities.log("Registration failed: " + ex.Message);
                return "ERR";
            }
        }
    }
}
