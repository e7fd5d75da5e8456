using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Principal;
using System.ServiceProcess;
using GarvaRa;
using Microsoft.Win32;

namespace BelroZa_ConsoleGUI
{
    internal class Utilities
    {
        /// <summary>
        /// The languages in the order of MainWindow's language ComboBox.
        /// </summary>
        private static readonly string[] languages = { "it-IT", "en-US", "es-ES", "fr-FR", "pt-BR", "de-DE" };
        private const int english = 1;

        /// <summary>
        /// Appends to GardeLin's log beside the service's; a failure drops the line.
        /// </summary>
        internal static void log(string msg)
        {
            try
            {
                File.AppendAllText(varglobal.default_log_filename, DateTime.Now.ToString("dd-MM-yyyy H:mm:ss") + " " + msg + Environment.NewLine);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The MAC address of the first working network adapter other than loopback, as twelve
        /// hex digits; "" when there is none.
        /// </summary>
        internal static string GetMacAddress()
        {
            NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
                n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            return nic == null ? "" : nic.GetPhysicalAddress().ToString();
        }

        /// <summary>
        /// "001122AABBCC" becomes "00:11:22:AA:BB:CC".
        /// </summary>
        internal static string MacAddressFormatter(string macAddress)
        {
            return string.Join(":", Enumerable.Range(0, macAddress.Length / 2).Select(i => macAddress.Substring(i * 2, 2)));
        }

        /// <summary>
        /// The ID the service writes under HKLM\SOFTWARE\Ixlebex Console, "" when missing.
        /// </summary>
        internal static string ReadConsoleRegKey()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Ixlebex Console", false))
            {
                return key == null ? "" : (key.GetValue("ID") as string ?? "");
            }
        }

        /// <summary>
        /// Looks the service up and keeps its controller in varglobal.sc.
        /// </summary>
        internal static bool IsServiceInstalled(string name)
        {
            try
            {
                varglobal.sc = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == name);
                return varglobal.sc != null;
            }
            catch (Exception ex)
            {
                log("Message: " + ex.Message);
                return false;
            }
        }

        internal static bool IsAdministrator()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Starts GardeLin again elevated and ends this instance. When the elevation is refused
        /// the error's HResult comes back (-2147467259 when the user says no).
        /// </summary>
        internal static string RestartAsAdministrator()
        {
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = Assembly.GetExecutingAssembly().Location,
                    Arguments = string.Join(" ", App.argsList),
                    UseShellExecute = true,
                    Verb = "runas"
                });
                Environment.Exit(0);
                return "OK";
            }
            catch (Win32Exception ex)
            {
                log("Restart as administrator refused: " + ex.Message);
                return ex.HResult.ToString();
            }
        }

        /// <summary>
        /// The ComboBox index of a language name; English when the name is unknown or empty.
        /// </summary>
        internal static int language_selector(string language)
        {
            int index = Array.IndexOf(languages, language);
            return index < 0 ? english : index;
        }

        /// <summary>
        /// The language name of a ComboBox index; English when nothing is selected.
        /// </summary>
        internal static string language_selector(int index)
        {
            return index >= 0 && index < languages.Length ? languages[index] : languages[english];
        }
    }
}
