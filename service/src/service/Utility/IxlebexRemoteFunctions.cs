/*
 * Refreshes the shared varglobal fields that describe the remote-access tool: whether its service
 * and program are installed, the identity values read from the tool's own ini file, and its
 * access-account names. RefreshIR reads the ini at remote_inifile_path. RefreshIR_IV reads
 * remoteIViniPath, looks for the IV process, and also stamps a keep-alive time and a connection
 * flag when that process runs. Both methods copy the id, and where reached the service state, into
 * the agent's ini (varglobal.ini) under IXLEBEXREMOTE. A missing folder, file or CHFP target
 * empties the fields instead of reading them.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.ServiceModel.Channels;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Net.Security;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Threading;
using System.Net.Http.Headers;
using service.ini;

namespace service.Utility
{
    /// <summary>
    /// Static helpers that fill the shared varglobal status fields and the agent's IXLEBEXREMOTE
    /// settings section from the remote tool's own ini file, installed-program list, processes and
    /// services.
    /// </summary>
    public class IxlebexRemoteFunctions
    {
        /// <summary>
        /// %ProgramW6432% expands to the 64-bit Program Files folder. If the variable isn't
        /// defined, ExpandEnvironmentVariables returns the text unchanged.
        /// </summary>
        public static string ProgramFiles = Environment.ExpandEnvironmentVariables("%ProgramW6432%");
        public static string ProgramFilesX86 = Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%");
        
        /// <summary>
        /// Returns true at the first process whose main module's version resource has this
        /// OriginalFilename. The on-disk file name isn't checked, so a renamed copy still matches.
        /// </summary>
        internal static bool CheckRemoteIVProcess()
        {
            foreach (Process s in Process.GetProcesses())
            {
                // Process id 0 is the System Idle process, which has no main module to read.
                if (s.Id == 0) continue;
                // Reading MainModule throws for processes the service can't open (access denied,
                // or a 32/64-bit mismatch) and for processes that exit mid-scan. Those processes
                // are skipped and the scan goes on.
                try
                {
                    FileVersionInfo f = FileVersionInfo.GetVersionInfo(s.MainModule.FileName);
                    if (f.OriginalFilename == "IxlebexRemoteIV.exe") { return true; }
                }
                catch(Exception ex)
                {
                    //Ignore Exception "Un messaggio non è stato inviato durante il periodo di timeout" (System process?)
                }
            }
            return false;
        }

        /// <summary>
        /// The result is one of four outcomes. The fields are emptied when the folder or file is
        /// missing, when CHFP in section CH is empty, or when CHFP names a file that doesn't exist.
        /// In the last case CHFP is also blanked in the remote ini. Only when every check passes
        /// are the CH values, NoControl and the ACCESS_ACCOUNTS names copied. The service state
        /// goes to the agent ini in the missing-file and success cases, but not in the two CHFP
        /// cases.
        /// </summary>
        internal static void RefreshIR()
        {
            
            // GetWindowsMachineGuid returns "" and logs when the Cryptography key can't be opened,
            // and null when the value is absent.
            varglobal.windowsMachineGuid = Utilities.GetWindowsMachineGuid();
            // IsServiceInstalled also sets varglobal.service_remote, which the status below reads.
            varglobal.service_remote_ISinstalled = Utilities.IsServiceInstalled("IxlebexRemoteSvc");
            bool isRunning = false;

            //aggiorrna IxlebexRemote in installed_application
            if (Utilities.CheckInstalled("IxlebexRemote")) { varglobal.installed_remote = "1"; } else { varglobal.installed_remote = null; }
            //Controllo su processi attivi
            Process[] processName = Process.GetProcessesByName("IxlebexRemote");
            if (processName.Length > 0) isRunning = true;

            // Removing the file name leaves the folder. "C:\X\IxlebexRemote.ini" gives "C:\X\".
            // Replace removes every occurrence, not just the final one.
            if (!Directory.Exists(varglobal.remote_inifile_path.Replace("IxlebexRemote.ini", "")) || !File.Exists(varglobal.remote_inifile_path))
            {
                // Reset branch: remote_viewonly becomes "0" rather than empty, and the agent ini's
                // IXLEBEXREMOTE id is cleared too.
                varglobal.id_remote = "";
                varglobal.chka = "";
                varglobal.chln = "";
                varglobal.chfp = "";
                varglobal.chpv = "";
                varglobal.chga = "";
                varglobal.chco = "";
                varglobal.remote_viewonly = "0";
                varglobal.clac = "";
                varglobal.id_remote = "";

                varglobal.ini.IniWriteValue("IXLEBEXREMOTE", "id", "");

                if (varglobal.service_remote_ISinstalled)
                {
                    varglobal.ini.IniWriteValue("IXLEBEXREMOTE", "isServiceInstalled", "YES");
                    // Reports on the controller cached by IsServiceInstalled above. If no
                    // controller was cached, IsServiceRunning returns "NotInstalled".
                    varglobal.ini.IniWriteValue("IXLEBEXREMOTE", "ServiceStatus", Utilities.IsServiceRunning(varglobal.service_remote));
                }    
                else
                    varglobal.ini.IniWriteValue("IXLEBEXREMOTE", "isServiceInstalled", "NO");
            }
            else
            {
                
                // remote_ini points at the tool's own ini, so later writes through it, such as
                // clearing CHFP, change that file and not the agent's.
                varglobal.remote_ini = new IniFile(varglobal.remote_inifile_path);

                varglobal.chfp = varglobal.remote_ini.IniReadValue("CH", "CHFP", "");
                // An empty CHFP counts as not configured. The service-state keys aren't written in
                // this branch, so the agent ini keeps its earlier values.
                if (String.IsNullOrEmpty(varglobal.chfp))
                {
                    varglobal.id_remote = "";
                    varglobal.chka = "";
                    varglobal.chln = "";
                    varglobal.chfp = "";
                    varglobal.chpv = "";
                    varglobal.chga = "";
                    varglobal.chco = "";
                    varglobal.remote_viewonly = "0";
                    varglobal.clac = "";
                    varglobal.id_remote = "";

                    varglobal.ini.IniWriteValue("IXLEBEXREMOTE", "id", "");
                }
                else
                {
                    // CHFP holds a file path. When that file is gone the entry is blanked, so the
                    // next refresh takes the empty-CHFP branch above.
                    if (!File.Exists(varglobal.chfp))
                    {
                        varglobal.remote_ini.IniWriteValue("CH", "CHFP", "");
                        varglobal.id_remote = "";
                        varglobal.chka = "";
                        varglobal.chln = "";
                        varglobal.chfp = "";
                        varglobal.chpv = "";
                        varglobal.chga = "";
                        varglobal.chco = "";
                        varglobal.remote_viewonly = "0";
                        varglobal.clac = "";
                        varglobal.id_remote = "";

                        varglobal.ini.IniWriteValue("IXLEBEXREMOTE", "id", "");
                    }
                    else
                    {
                        // SHORTID becomes id_remote, which is also the id written to the agent ini
                        // below.
                        varglobal.id_remote = varglobal.remote_ini.IniReadValue("CH", "SHORTID", "");
                        varglobal.chka = varglobal.remote_ini.IniReadValue("CH", "CHKA", "");
                        varglobal.chln = varglobal.remote_ini.IniReadValue("CH", "CHLN", "");
                        varglobal.chpv = varglobal.remote_ini.IniReadValue("CH", "CHPV", "");
                        varglobal.chga = varglobal.remote_ini.IniReadValue("CH", "CHGA", "");
                        varglobal.chco = varglobal.remote_ini.IniReadValue("CH", "CHCO", "");
                        // NoControl is copied as stored and may be "", unlike the "0" set in the
                        // reset branches.
                        varglobal.remote_viewonly = varglobal.remote_ini.IniReadValue("SETTINGS", "NoControl", "");
                        varglobal.clac = "";
                        // Only key names of ACCESS_ACCOUNTS are used, and empty names are skipped.
                        // Example: names "a", "", "b" build "a;b;", which TrimEnd turns into
                        // "a;b". No names gives "".
                        string[] clac = varglobal.remote_ini.GetEntryNames("ACCESS_ACCOUNTS");
                        foreach (string c in clac)
                        {
                            if (!String.IsNullOrEmpty(c)) varglobal.clac += c + ";";
                        }

                        varglobal.clac = varglobal.clac.TrimEnd(';');

                        varglobal.ini.IniWriteValue("IXLEBEXREMOTE", "id", varglobal.id_remote);

                        if (varglobal.service_remote_ISinstalled) {
                            varglobal.ini.IniWriteValue("IXLEBEXREMOTE", "isServiceInstalled", "YES");
                            varglobal.ini.IniWriteValue("IXLEBEXREMOTE", "ServiceStatus", Utilities.IsServiceRunning(varglobal.service_remote));
                        }
                        else
                            varglobal.ini.IniWriteValue("IXLEBEXREMOTE", "isServiceInstalled", "NO");
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same three checks as RefreshIR, applied to remoteIViniPath. In every branch,
        /// chka is the current local time as 14 digits, year first with a 24-hour clock, when the
        /// IV process runs, and "" otherwise. chco is "1" only when the process runs and
        /// fromPostRemote is false. The one exception is a valid ini with fromPostRemote true,
        /// where chco is copied from the ini's CHCO.
        /// </summary>
        internal static void RefreshIR_IV(bool fromPostRemote=false)
        {
            varglobal.windowsMachineGuid = Utilities.GetWindowsMachineGuid();
            // This name also makes IsServiceInstalled cache the controller in
            // varglobal.service_remote, which the ServiceStatus writes below read.
            varglobal.service_remote_ISinstalled = Utilities.IsServiceInstalled("IxlebexService");
            varglobal.installed_remote = "";
            bool isRunning = false;

            //Controllo su processi attivi
            if (CheckRemoteIVProcess())
            {
                isRunning = true;
                // Pauses 3 seconds before the ini is read, and the calling thread is blocked for
                // that time.
                Thread.Sleep(3000);
            }

            //aggiorrna IxlebexRemoteIV in installed_application
            if (Utilities.CheckInstalled("IxlebexRemote")) { varglobal.installed_remote = "1"; } else { varglobal.installed_remote = null; }


            // Path.GetFileName supplies the name to strip, so the folder test works for any ini
            // file name. Example: "C:\R\x.ini" gives the folder "C:\R\".
            string searchFilename = Path.GetFileName(varglobal.remoteIViniPath);
            if (!Directory.Exists(varglobal.remoteIViniPath.Replace(searchFilename, "")) || !File.Exists(varglobal.remoteIViniPath))
            {
                varglobal.id_remote = "";
                varglobal.chka = isRunning ? DateTime.Now.ToString("yyyyMMddHHmmss") : "";
                varglobal.chln = "";
                varglobal.chfp = "";
                varglobal.chpv = "";
                varglobal.chga = "";
                // Example: running and not from PostRemote gives "1". Running and from PostRemote
                // gives "0", and not running also gives "0".
                varglobal.chco = isRunning && !fromPostRemote ? "1" : "0";
                varglobal.remote_viewonly = "0";
                varglobal.clac = "";
                varglobal.id_remote = "";

                varglobal.ini.IniWriteValue("IXLEBEXREMOTE", "id", "");

                if (varglobal.service_remote_ISinstalled)
                {
                    varglobal.ini.IniWriteValue("IXLEBEXREMOTE", "isServiceInstalled", "YES");
                    varglobal.ini.IniWriteValue("IXLEBEXREMOTE", "ServiceStatus", Utilities.IsServiceRunning(varglobal.service_remote));
                }
                else
                    varglobal.ini.IniWriteValue("IXLEBEXREMOTE", "isServiceInstalled", "NO");
            }
            else
            {
                // From here on, remote_ini refers to the IV ini, replacing any IniFile set by
                // RefreshIR.
                varglobal.remote_ini = new IniFile(varglobal.remoteIViniPath);

                varglobal.chfp = varglobal.remote_ini.IniReadValue("CH", "CHFP", "");
                if (String.IsNullOrEmpty(varglobal.chfp))
                {
                    varglobal.id_remote = "";
                    varglobal.chka = isRunning ? DateTime.Now.ToString("yyyyMMddHHmmss") : "";
                    varglobal.chln = "";
                    varglobal.chfp = "";
                    varglobal.chpv = "";
                    varglobal.chga = "";
                    varglobal.chco = isRunning && !fromPostRemote ? "1" : "0";
                    varglobal.remote_viewonly = "0";
                    varglobal.clac = "";
                    varglobal.id_remote = "";

                    varglobal.ini.IniWriteValue("IXLEBEXREMOTE", "id", "");
                }
                else
                {
                    if (!File.Exists(varglobal.chfp))
                    {
                        // Blanking CHFP in the IV ini sends the next refresh to the empty-CHFP
                        // branch.
                        varglobal.remote_ini.IniWriteValue("CH", "CHFP", "");
                        varglobal.id_remote = "";
                        varglobal.chka = isRunning ? DateTime.Now.ToString("yyyyMMddHHmmss") : "";
                        varglobal.chln = "";
                        varglobal.chfp = "";
                        varglobal.chpv = "";
                        varglobal.chga = "";
                        varglobal.chco = isRunning && !fromPostRemote ? "1" : "0";
                        varglobal.remote_viewonly = "0";
                        varglobal.clac = "";
                        varglobal.id_remote = "";

                        varglobal.ini.IniWriteValue("IXLEBEXREMOTE", "id", "");
                    }
                    else
                    {

                        // CHCO is read in every case but used only when fromPostRemote is true.
                        // Otherwise chco only reflects whether the process was found.
                        string chco = varglobal.remote_ini.IniReadValue("CH", "CHCO", "");
                        if(fromPostRemote)
                            varglobal.chco = chco;
                        else
                            varglobal.chco = isRunning ? "1" : "0";
                        varglobal.id_remote = varglobal.remote_ini.IniReadValue("CH", "SHORTID", "");
                        varglobal.chka = isRunning ? DateTime.Now.ToString("yyyyMMddHHmmss") : "";
                        varglobal.chln = varglobal.remote_ini.IniReadValue("CH", "CHLN", "");
                        varglobal.chpv = varglobal.remote_ini.IniReadValue("CH", "CHPV", "");
                        varglobal.chga = varglobal.remote_ini.IniReadValue("CH", "CHGA", "");
                        varglobal.remote_viewonly = varglobal.remote_ini.IniReadValue("SETTINGS", "NoControl", "");
                        varglobal.clac = "";
                        // Builds the same ';'-joined name list as RefreshIR, with empty names
                        // skipped and the trailing ';' trimmed.
                        string[] clac = varglobal.remote_ini.GetEntryNames("ACCESS_ACCOUNTS");
                        foreach (string c in clac)
                        {
                            if (!String.IsNullOrEmpty(c)) varglobal.clac += c + ";";
                        }

                        varglobal.clac = varglobal.clac.TrimEnd(';');

                        varglobal.ini.IniWriteValue("IXLEBEXREMOTE", "id", varglobal.id_remote);

                        // service_remote_ISinstalled here reflects the service name checked at the
                        // top of this method, not the one RefreshIR uses.
                        if (varglobal.service_remote_ISinstalled)
                        {
                            varglobal.ini.IniWriteValue("IXLEBEXREMOTE", "isServiceInstalled", "YES");
                            varglobal.ini.IniWriteValue("IXLEBEXREMOTE", "ServiceStatus", Utilities.IsServiceRunning(varglobal.service_remote));
                        }
                        else
                            varglobal.ini.IniWriteValue("IXLEBEXREMOTE", "isServiceInstalled", "NO");
                    }
                }
            }
        }
    }
}
