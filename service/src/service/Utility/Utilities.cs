/*
 * Static helpers for the service: hex hashing of strings, an append-only text log, logging of an
 * HTTP error reply, storing the server's reply in the agent ini, and lookups in the Windows
 * service list, the registry and the OS edition. State is shared through varglobal.
 * IsServiceInstalled caches a ServiceController that IsServiceRunning later reports on, and the
 * console ID written to the registry is copied into the agent ini. Several helpers catch errors,
 * log them through log and return false, null, "NotInstalled" or "ERR". The hashing and most
 * registry reads let exceptions through.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Reflection;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Net.Http;
using Newtonsoft.Json;
using service.ini;
using System.Linq;
using System.Collections.Generic;


namespace service.Utility
{
    class Utilities
    {
        /// <summary>
        /// Returns the MD5 of the input's ASCII bytes as 32 uppercase hex digits, two per byte from
        /// "X2". Non-ASCII characters become '?' before hashing, so inputs that differ only in
        /// those characters give the same hash.
        /// </summary>
        internal static string HashMD5(string input)
        {
            MD5 h_md5 = MD5.Create();
            byte[] data = Encoding.ASCII.GetBytes(input);
            byte[] hash = h_md5.ComputeHash(data);
            StringBuilder s_builder = new StringBuilder();

            for (int i = 0; i < hash.Length; i++)
            {
                s_builder.Append(hash[i].ToString("X2"));
            }

            return s_builder.ToString();
        }
        /// <summary>
        /// Uses the same scheme with SHA-256, giving 64 uppercase hex digits.
        /// </summary>
        internal static string HashSha256(string input)
        {
            SHA256 big_hash = SHA256.Create();
            byte[] data = Encoding.ASCII.GetBytes(input);
            byte[] hash = big_hash.ComputeHash(data);
            StringBuilder s_builder = new StringBuilder();

            for (int i = 0; i < hash.Length; i++)
            {
                s_builder.Append(hash[i].ToString("X2"));
            }

            return s_builder.ToString();
        }

        internal static void CreateApiException(HttpResponseMessage response)
        {
            // .Result blocks the calling thread until the whole body has been read.
            var error = response.Content.ReadAsStringAsync().Result;
            var definition = new { Message = "", ModelState = new Dictionary<string, string[]>() };
            var badRequest = JsonConvert.DeserializeAnonymousType(error, definition);

            var exception = new Exception(response.ToString());
            // With ModelState present, each entry's messages are joined with "|", then logged and
            // stored in the exception's Data under keys 0, 1, 2 and so on.
            if (badRequest.ModelState != null)
            {
                // Example: ModelState {"Name": ["required", "too long"]} yields "required|too
                // long" at Data[0]. Select is lazy, so Count and ElementAt re-run the query on
                // each loop step.
                var errorResult = badRequest.ModelState.Select(kvp => string.Join("|", kvp.Value));
                for (int i = 0; i < errorResult.Count(); i++)
                {
                    exception.Data.Add(i, errorResult.ElementAt(i));
                    log("BadRequest: " + errorResult.ElementAt(i));
                }
            }
            else
            {

                // Here the body must be a flat JSON object of strings. Any other shape makes
                // Json.NET throw, and that exception leaves this method.
                var jobject = JsonConvert.DeserializeObject<Dictionary<string, string>>(error);

                var cont = 0;
                foreach (var pair in jobject)
                {
                    cont += 1;
                    exception.Data.Add(pair.Key, pair.Value);
                    // cont numbers the logged pairs from 1, so the first line reads
                    // Error[1]:key=value.
                    log("Error[" + cont.ToString() + "]:" + pair.Key + "=" + pair.Value);
                }
            }
        }

        /// <summary>
        /// Appends one line to varglobal.default_log_filename: the local time as "dd-MM-yyyy
        /// H:mm:ss", then the message. The file is opened and closed on each call. Any failure,
        /// such as a locked file, a missing folder or a null path, is swallowed, so logging never
        /// throws.
        /// </summary>
        internal static void log(string msg)
        {
            //----------------Log file (Full path)-----------------------------//
            string log_filename = varglobal.default_log_filename;
            //-----------------------------------------------------------------//
            DateTime now = DateTime.Now;

            string full_msg = now.ToString("dd-MM-yyyy H:mm:ss") + " " + msg;

            try
            {
                using (StreamWriter w = new StreamWriter(log_filename, true))
                {
                    w.WriteLine(full_msg);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Copies the server reply into varglobal and the agent ini. This covers the command flags,
        /// the current agent version, the last keep-alive time, a local timestamp of this write,
        /// the running assembly's folder and the PC notes.
        /// </summary>
        internal static void cronTask_replyReader(service.Infrastructure.ComputerModel reply)
        {
            varglobal.command_backup = reply.command_backup;
            varglobal.command_remote = reply.command_remote;
            varglobal.agent_current_release_version = reply.agent_current_version;
            varglobal.ini.IniWriteValue("IHS_REFRESH", "command_backup", reply.command_backup.ToString());
            varglobal.ini.IniWriteValue("IHS_REFRESH", "command_remote", reply.command_remote.ToString());
            varglobal.ini.IniWriteValue("IHS_REFRESH", "dt_lastkeepalive_ihs", reply.dt_lastkeepalive_ihs);
            varglobal.ini.IniWriteValue("IHS_REFRESH", "last_update", DateTime.Now.ToString("yyyyMMddHHmmss"));
            varglobal.ini.IniWriteValue("IHS_REFRESH", "path", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            varglobal.ini.IniWriteValue("UPDATE", "agent_current_version", reply.agent_current_version);
            varglobal.ini.IniWriteValue("SETTINGS", "pc_notes", reply.note);
            // Status "1" maps to "active", "-1" to "inactive" and "99" to "BL". Any other code
            // leaves the stored status unchanged.
            switch (reply.status)
            {
                case "1":
                    varglobal.ini.IniWriteValue("IHS_REFRESH", "status", "active");
                    break;
                case "-1":
                    varglobal.ini.IniWriteValue("IHS_REFRESH", "status", "inactive");
                    break;
                case "99":
                    varglobal.ini.IniWriteValue("IHS_REFRESH", "status", "BL");
                    varglobal.ini.IniWriteValue("ACCESS", null, null);
                    // isBlacklisted is only set here, and only in memory; this method never clears
                    // it.
                    varglobal.isBlacklisted = true;
                    break;
            }
        }
        /// <summary>
        /// Matches ServiceName exactly and case-sensitively; display names aren't checked. Returns
        /// false both when the service is absent and when the list can't be read; the second case
        /// is logged.
        /// </summary>
        internal static bool IsServiceInstalled(string name)
        {
            // get list of Windows services
            try
            {
                ServiceController[] services = ServiceController.GetServices();

                // try to find service name
                foreach (ServiceController service in services)
                {
                    if (service.ServiceName == name)
                    {
                        // The remote tool's service names cache the controller that the status checks read later.
                        if (name == "IxlebexService" || name == "IxlebexRemoteSvc") varglobal.service_remote = service;
                        return true;
                    }
                }
                return false;

            }
            catch (Exception ex)
            {
                log("Message: " + ex.Message);
                log("StackTrace: " + ex.StackTrace);
                // Concatenating InnerException uses its ToString, which can span several lines;
                // null adds nothing.
                log("InnerException: " + ex.InnerException);
                return false;
            }
        }
        /// <summary>
        /// Works like IsServiceInstalled but compares upper-cased names and returns the controller
        /// itself. It returns null when nothing matches or on error, a null name included, and it
        /// never sets varglobal.service_remote.
        /// </summary>
        internal static ServiceController GetServiceInstalled(string name)
        {
            // get list of Windows services
            try
            {
                ServiceController[] services = ServiceController.GetServices();

                // try to find service name
                foreach (ServiceController service in services)
                {
                    if (service.ServiceName.ToUpper() == name.ToUpper())
                    {
                        return service;
                    }
                }
                return null;

            }
            catch (Exception ex)
            {
                log("Message: " + ex.Message);
                log("StackTrace: " + ex.StackTrace);
                log("InnerException: " + ex.InnerException);
                return null;
            }
        }
        /// <summary>
        /// True only when the console key exists and the value named by
        /// varglobal.registryKeyConsoleGUID is a non-empty string. A non-string value reads as null
        /// and counts as missing. The key is opened for writing, which needs administrative rights;
        /// without them the error is logged and the method returns false.
        /// </summary>
        internal static bool ExistConsoleRegKey()
        {
            try
            {
                //Console install path
                //HKLM\SOFTWARE\Ixlebex Console
                RegistryKey sw = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Ixlebex Console", true);
                if (sw == null)
                {
                    log("Key Not Found");
                    return false;
                }
                else
                {
                    string key = sw.GetValue(varglobal.registryKeyConsoleGUID) as string;
                    if (key == "" || key == null)
                    {
                        log("Key \"Ixlebex Console\" found but no ID found inside");
                        sw.Close();
                        return false;
                    }
                    else
                    {
                        sw.Close();
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                log(ex.Message);
                log(ex.StackTrace);
                log(ex.Source);
                return false;
            }
        }
        /// <summary>
        /// Returns "" when the key is missing but null when the value is absent or not a string, so
        /// callers see both. There is no try block, so failures when opening the key propagate to
        /// the caller.
        /// </summary>
        internal static string GetMachineGuid()
        {
            //Console install path
            //HKLM\SOFTWARE\Ixlebex Console
            RegistryKey sw = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Ixlebex Console", true);
            if (sw == null)
            {
                log("Machine Guid Not Found");
                return "";
            }
            else
            {
                string key = sw.GetValue(varglobal.registryKeyConsoleGUID) as string;
                sw.Close();
                return key;
            }
        }

        internal static string GetWindowsMachineGuid()
        {
            // Opened read-only. For a 32-bit process on 64-bit Windows the read is redirected to
            // the Wow6432Node view, where MachineGuid can be absent, giving null.
            RegistryKey sw = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography", false);
            if (sw == null)
            {
                log("Windows Machine Guid Not Found");
                return "";
            }
            else
            {
                string key = sw.GetValue("MachineGuid") as string;
                sw.Close();
                return key;
            }
        }

        /// <summary>
        /// Returns ExePath from the backup key: "" if the key is missing, null if the value is.
        /// </summary>
        internal static string GetIxlebexBackupPath()
        {
            RegistryKey sw = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Ixlebex Backup", true);
            if (sw == null)
            {
                log("Ixlebex Backup key not found.");
                return "";
            }
            else
            {
                string key = sw.GetValue("ExePath") as string;
                sw.Close();
                return key;
            }
        }
         
        /// <summary>
        /// Case-sensitive substring match on DisplayName in both the 64-bit and Wow6432Node
        /// uninstall lists. "IxlebexRemote" also matches any longer name containing it.
        /// </summary>
        public static bool CheckInstalled(string c_name)
        {
            // The 64-bit list is searched first and the Wow6432Node list second, so a match in the
            // first returns without opening the second.
            string DisplayName;
            string subkeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            RegistryKey key = Registry.LocalMachine.OpenSubKey(subkeyName);
            if (key != null)
            {
                // Select opens each subkey lazily, and the using disposes it right after
                // DisplayName is read.
                foreach (RegistryKey subkey in key.GetSubKeyNames().Select(keyName => key.OpenSubKey(keyName)))
                {
                    using (subkey)
                        DisplayName = subkey.GetValue("DisplayName") as string;
                    if (DisplayName != null && DisplayName.Contains(c_name))
                    {
                        // The parent key is closed before the early return. Subkeys are already
                        // disposed at this point.
                        key.Close();
                        return true;
                    }
                }
                key.Close();
            }
            subkeyName = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
            // On 32-bit Windows this path usually doesn't exist, so key is null and the block is
            // skipped.
            key = Registry.LocalMachine.OpenSubKey(subkeyName);
            if (key != null)
            {
                foreach (RegistryKey subkey in key.GetSubKeyNames().Select(keyName => key.OpenSubKey(keyName)))
                {
                    using (subkey)
                        DisplayName = subkey.GetValue("DisplayName") as string;
                    if (DisplayName != null && DisplayName.Contains(c_name))
                    {
                        key.Close();
                        return true;
                    }
                }
                key.Close();
            }
            return false;
        }

        /// <summary>
        /// Creates or opens the console key under HKLM\SOFTWARE and writes a new random GUID as
        /// value "ID". Returns the GUID string (32 hex digits in 8-4-4-4-12 groups, 36 characters
        /// with hyphens), or "ERR" after logging if any step throws.
        /// </summary>
        internal static string CreateConsoleRegKey()
        {
            try
            {
                //Generate GUID
                Guid newGuid = Guid.NewGuid();
                string key_value = newGuid.ToString();

                //Console install path
                //HKLM\SOFTWARE\Ixlebex Console
                RegistryKey sw = Registry.LocalMachine.OpenSubKey(@"SOFTWARE", true);
                RegistryKey rk = sw.CreateSubKey("Ixlebex Console");

                using (rk)
                {
                    rk.SetValue("ID", key_value);
                }

                // The ini writes come after the registry write. If the registry step throws,
                // neither ini entry changes.
                varglobal.ini.IniWriteValue("CONSOLE", "ID", key_value);
                varglobal.ini.IniWriteValue("SETTINGS", "machine_guid", key_value);


                sw.Close();
                return key_value;
            }
            catch (Exception ex)
            {
                log(ex.Message);
                log(ex.StackTrace);
                log(ex.Source);
                return "ERR";
            }
        }

        internal static string IsServiceRunning(ServiceController serv_contr)
        {
            try
            {

                if (serv_contr == null)
                    return "NotInstalled";

                // ServiceController keeps the Status from its last refresh. Without Refresh, a
                // controller cached earlier by IsServiceInstalled would report an old state.
                serv_contr.Refresh();
                switch (serv_contr.Status)
                {
                    case ServiceControllerStatus.Running:
                        return "Running";
                    case ServiceControllerStatus.Stopped:
                        return "Stopped";
                    case ServiceControllerStatus.Paused:
                        return "Paused";
                    case ServiceControllerStatus.StopPending:
                        return "StopPending";
                    case ServiceControllerStatus.StartPending:
                        return "StartPending";
                    // ContinuePending and PausePending fall here. A null controller or any error,
                    // including a service removed since it was cached, gives "NotInstalled".
                    default:
                        return "StatusChanging";
                }

            }
            catch (Exception ex)
            {
                log("Message: " + ex.Message);
                log("StackTrace: " + ex.StackTrace);
                log("InnerException: " + ex.InnerException);
                return "NotInstalled";
            }

        }


        /// <summary>
        /// IsOS isn't exported from shlwapi by name, so "#437" binds it by ordinal.
        /// </summary>
        [DllImport("shlwapi.dll", SetLastError = true, EntryPoint = "#437")]
        static extern bool IsOS(int os);

        /// <summary>
        /// OS_ANYSERVER, 29 in the Windows headers, makes IsOS return true on any server edition of
        /// Windows.
        /// </summary>
        const int OS_ANYSERVER = 29;
        public static bool IsWindowsServer()
        {
            return IsOS(OS_ANYSERVER);
        }
    }
}
