using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using BelroZa_ConsoleGUI;
using GarvaRa.BelroZa_ServiceReference;

namespace GarvaRa.Methods
{
    /// <summary>
    /// GardeLin's calls on the service for the start, the options and the workgroup box.
    /// </summary>
    public class Functions
    {
        /// <summary>
        /// At start, a registered PC has the service refresh what the console holds for it
        /// (workgroup, notes) into the settings file.
        /// </summary>
        public static async Task OnStartInfo()
        {
            try
            {
                string id_computer = varglobal.ini.IniReadValue("SETTINGS", "id_computer", "");
                if (varglobal.ini.IniReadValue("ACCESS", "Registered", "").ToUpper() == "YES" && id_computer != "")
                {
                    using (var client = new HS_InterfaceClient())
                    {
                        Utilities.log("Start info: " + await client.GetComputerAsync(id_computer));
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.log("Start info failed: " + ex.Message);
            }
        }

        public static void checkRunAtStartup(CheckBox runAtStartup)
        {
            runAtStartup.IsChecked = varglobal.rkApp.GetValue(varglobal.registryKeyAppName) != null;
        }

        /// <summary>
        /// Fills the box with the workgroup's name as the console has it; on an error, with the
        /// name last stored.
        /// </summary>
        public static async void wg_loading(TextBox wg_name)
        {
            try
            {
                await wg_update(wg_name);
            }
            catch (Exception ex)
            {
                Utilities.log("Workgroup loading failed: " + ex.Message);
                wg_name.Text = varglobal.ini.IniReadValue("SETTINGS", "wg_name", "");
            }
        }

        /// <summary>
        /// Has the service read the workgroup from the console, then shows its name. Connection
        /// errors reach the caller.
        /// </summary>
        public static async Task wg_update(TextBox wg_name)
        {
            using (var client = new HS_InterfaceClient())
            {
                string status = await client.GetWorkgroupAsync(varglobal.ini.IniReadValue("SETTINGS", "id_workgroup", ""));
                Utilities.log("Workgroup update: " + status);
            }
            wg_name.Text = varglobal.ini.IniReadValue("SETTINGS", "wg_name", "");
        }

        /// <summary>
        /// Sends a message to the console's hub through the service.
        /// </summary>
        public static void SendRTM(string message)
        {
            try
            {
                using (var client = new HS_InterfaceClient())
                {
                    client.RTM(message);
                }
            }
            catch (Exception ex)
            {
                Utilities.log("RTM failed: " + ex.Message);
            }
        }
    }
}
