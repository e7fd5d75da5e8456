/*
 * Runs as a Windows service that opens a WCF host, starts a job scheduler and keeps a SignalR hub
 * client connected; when started from a console it installs or uninstalls itself instead. Main
 * chooses the path, and for a real service run it hands a new instance to ServiceBase.Run, which
 * then drives OnStart, OnStop, OnPause, OnContinue and OnShutdown. OnStart prepares the ini file
 * held in varglobal, opens the host, starts the scheduler, gathers system data and creates the hub
 * client. A timer created with each instance polls that client and restarts it when it is
 * disconnected. OnStop and OnShutdown tear down the same pieces, but only while a host is open.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using SignalRClientConsole.HubClients;
using service.Utility;
using service.Methods;
using service.ini;

namespace BelroZa.WindowsService
{
    public class BelroZaService : ServiceBase
    {
        /// <summary>
        /// A non-null value marks a started service; OnStart closes any leftover host, and OnStop
        /// and OnShutdown skip all teardown while it is null.
        /// </summary>
        public ServiceHost serviceHost = null;
        /// <summary>
        /// Static so the static timer callback can reach it; it is shared across instances and
        /// lives for the whole process.
        /// </summary>
        public static MyHubClient hubClient;

        /// <summary>
        /// Runs from construction, not from OnStart: first tick after 25 seconds, then every 25
        /// seconds, on thread-pool threads. Held in a field so it stays reachable as long as the
        /// service object does.
        /// </summary>
        public System.Threading.Timer hubStatusTimer = new System.Threading.Timer(new System.Threading.TimerCallback(CheckHubStatus), null, 25000, 25000);

        /// <summary>
        /// Does nothing until OnStart has created the client. On a Disconnected state it claims the
        /// reconnect flag, may back off, then calls StartHub and resets the attempt counter.
        /// </summary>
        public static void CheckHubStatus(object state)
        {
            if (hubClient != null)
            {
                if (hubClient.State == Microsoft.AspNet.SignalR.Client.ConnectionState.Disconnected)
                {
                    // Timer ticks can overlap when one tick runs long, for example during the
                    // sleep below; the flag makes those later ticks return at once.
                    if (!varglobal.isReconnecting)
                    {
                        varglobal.isReconnecting = true;
                        varglobal.attemptNumber++;
                        // The counter is incremented before this test, so the backoff starts on
                        // the eleventh counted attempt.
                        if (varglobal.attemptNumber > 10)
                        {
                            var random = new System.Random();
                            // Next's upper bound is exclusive, so the wait is 5 to 9 whole
                            // minutes.
                            int randomNumber = random.Next(5, 10);
                            // Blocks this pool thread for the whole wait; ticks arriving meanwhile
                            // find isReconnecting set and return.
                            System.Threading.Thread.Sleep(TimeSpan.FromMinutes(randomNumber));
                        }
                        Utilities.log("Hub was found disconnected, reconnecting to the server...");
                        hubClient.StartHub();
                        varglobal.dt_lastHubRefresh = DateTime.Now;
                        varglobal.attemptNumber = 0;
                        // Cleared only by the tick that set it, so later ticks cannot start a
                        // second reconnect while this one runs.
                        varglobal.isReconnecting = false;
                    }                    
                }
            }
        }
        
        public BelroZaService()
        {
            // Must equal the name set in ProjectInstaller, under which the service control manager
            // registers and starts the service.
            ServiceName = "QuadaLio";
            AutoLog = true;
            CanShutdown = true;
            CanStop = true;
            // CanShutdown makes the service manager call OnShutdown at system shutdown;
            // CanPauseAndContinue enables OnPause and OnContinue.
            CanPauseAndContinue = true;
        }

        public static void Main(string[] args)
        {
            Utilities.log("Running main...");
            try
            {
                // True when launched from a console or desktop, false when started by the service
                // control manager.
                if (Environment.UserInteractive)
                {
                    // Arguments are joined with no separator, so only a single exact argument
                    // matches: "--install x" becomes "--installx" and falls to default, which does
                    // nothing.
                    switch (string.Concat(args))
                    {
                        case "--install":
                            // Passing only the assembly path runs the RunInstaller-marked
                            // installers in it, here ProjectInstaller.
                            System.Configuration.Install.ManagedInstallerClass.InstallHelper(new string[] { System.Reflection.Assembly.GetExecutingAssembly().Location });
                            // The folder is the ini path with its file name removed. If the folder
                            // is missing, both folder and file are created; if only the file is
                            // missing, the file alone is created with a CreationDate entry.
                            if (!System.IO.Directory.Exists((varglobal.default_ini_path).Replace("IxlebexCA.ini", "")))
                            {
                                System.IO.Directory.CreateDirectory((varglobal.default_ini_path).Replace("IxlebexCA.ini", ""));
                                varglobal.ini = new IniFile(varglobal.default_ini_path);
                                varglobal.ini.IniWriteValue("FILE", "CreationDate", DateTime.Now.ToString());
                            }
                            else if (!System.IO.File.Exists(varglobal.default_ini_path))
                            {
                                varglobal.ini = new IniFile(varglobal.default_ini_path);
                                varglobal.ini.IniWriteValue("FILE", "CreationDate", DateTime.Now.ToString());
                            }
                            FirewallException.Create();
                            break;
                        case "--uninstall":
                            System.Configuration.Install.ManagedInstallerClass.InstallHelper(new string[] { "/u", System.Reflection.Assembly.GetExecutingAssembly().Location });
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    Utilities.log("Running service...");
                    ServiceBase[] ServicesToRun = new ServiceBase[]
                        {
                            new BelroZaService()
                        };
                    // Blocks until the service stops, so the next log line is written only after
                    // shutdown.
                    ServiceBase.Run(ServicesToRun);
                    Utilities.log("Service run successfully.");
                }
            }
            catch (Exception ex)
            {
                // Line breaks are stripped so each message occupies a single log line.
                Utilities.log("Message: " + Regex.Replace(ex.Message ?? "", @"\r\n?|\n", ""));
                Utilities.log("StackTrace: " + Regex.Replace(ex.StackTrace ?? "", @"\r\n?|\n", ""));
                Utilities.log("InnerException: " + Regex.Replace(ex.InnerException != null ? ex.InnerException.Message : "", @"\r\n?|\n", ""));
            }
        }

        protected override void OnStart(string[] args)
        {
            Utilities.log("Starting service...");
            try
            {
                FirewallException.Create();
                // Closes a host left from an earlier start before a new one replaces it.
                if (serviceHost != null)
                {
                    serviceHost.Close();
                }

                // Same three-way setup as install, keyed on the folder and then the file. Only the
                // branch where the file already exists reads the token and the beta-channel
                // setting (default "NO"); a newly created file leaves those varglobal values as
                // they were.
                if (!System.IO.Directory.Exists((varglobal.default_ini_path).Replace("\\IxlebexCA.ini", "")))
                {
                    System.IO.Directory.CreateDirectory((varglobal.default_ini_path).Replace("\\IxlebexCA.ini", ""));
                    varglobal.ini = new IniFile(varglobal.default_ini_path);
                    varglobal.ini.IniWriteValue("SERVICE", "IniCreationDate", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    varglobal.ini.IniWriteValue("SERVICE", "LastStart", DateTime.Now.ToString("yyyyMMddHHmmss"));
                }
                else if (!System.IO.File.Exists(varglobal.default_ini_path))
                {
                    varglobal.ini = new IniFile(varglobal.default_ini_path);
                    varglobal.ini.IniWriteValue("SERVICE", "IniCreationDate", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    varglobal.ini.IniWriteValue("SERVICE", "LastStart", DateTime.Now.ToString("yyyyMMddHHmmss"));
                }
                else
                {
                    varglobal.ini = new IniFile(varglobal.default_ini_path);
                    varglobal.ini.IniWriteValue("SERVICE", "LastStart", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    varglobal.access_token = varglobal.ini.IniReadValue("ACCESS", "Token", "");
                    varglobal.useBetaChannel = varglobal.ini.IniReadValue("SERVICE", "useBetaChannel", "NO");
                }

                if (!Utilities.ExistConsoleRegKey())
                {
                    Utilities.CreateConsoleRegKey();
                }

                // No endpoints or base addresses are added here before Open.
                serviceHost = new ServiceHost(typeof(IHS_InterfaceService));
                serviceHost.Open();
                Utilities.log("Service Started Successfully");

                Utilities.log("Starting service scheduler");
                JobScheduler.Start();
                Utilities.log("Scheduler started successfully.");


                varglobal.ini.IniWriteValue("SERVICE", "Version", varglobal.agentSVCversion);

                // Failures while collecting system, security and disk data are only logged, so
                // startup goes on without them.
                try
                {
                    varglobal.systemInformation = new service.ITFunctions.SystemInformation();
                    varglobal.securityStatus = new service.ITFunctions.SecurityStatus();
                    varglobal.disksLayout = service.ITFunctions.Disk.GetDisksLayout(true);
                }
                catch (Exception ex)
                {
                    Utilities.log("Error in running WMI infos at service startup");
                    Utilities.log("Message: " + Regex.Replace(ex.Message ?? "", @"\r\n?|\n", ""));
                    Utilities.log("StackTrace: " + Regex.Replace(ex.StackTrace ?? "", @"\r\n?|\n", ""));
                    Utilities.log("InnerException: " + Regex.Replace(ex.InnerException != null ? ex.InnerException.Message : "", @"\r\n?|\n", ""));
                }

                Utilities.log("Starting Hub Client");

                // Created once per process and never set back to null; a later OnStart reuses the
                // same client. Reconnecting is left to the timer, which calls StartHub on a
                // Disconnected state.
                if (hubClient == null)
                {
                    hubClient = new MyHubClient();
                    varglobal.dt_lastHubRefresh = DateTime.Now;
                }

                try
                {
                    string afterUpdate = varglobal.ini.IniReadValue("SETUP", "afterUpdate", "");
                    // Matched case-insensitively through ToUpper, so "yes" also triggers the
                    // refresh.
                    if (afterUpdate.ToUpper() == "YES")
                    {
                        // Not awaited: the flag is cleared right away whatever the refresh does,
                        // so it runs at most once per flag, and its exceptions never reach the
                        // catch below.
                        System.Threading.Tasks.Task.Run(() => Methods.RefreshInfoTask());
                        varglobal.ini.IniWriteValue("SETUP", "afterUpdate", "");                        
                    }
                }
                catch (Exception e)
                {
                    Utilities.log("Error in performing post-update refresh.");
                    Utilities.log("Message: " + e.Message);
                    Utilities.log("StackTrace: " + e.StackTrace);
                }                

            }
            catch (Exception ex)
            {
                Utilities.log("Error while starting service");
                Utilities.log("Message: " + Regex.Replace(ex.Message ?? "", @"\r\n?|\n", ""));
                Utilities.log("StackTrace: " + Regex.Replace(ex.StackTrace ?? "", @"\r\n?|\n", ""));
                Utilities.log("InnerException: " + Regex.Replace(ex.InnerException != null ? ex.InnerException.Message : "", @"\r\n?|\n", ""));
                // Rethrown so the service manager sees the start fail instead of a running service
                // without its endpoint, scheduler or hub.
                throw;
            }
        }

        /// <summary>
        /// Order: close the host, record LastStop, stop the scheduler, clear the host, then close
        /// the hub. The hub is closed only inside this branch. The timer keeps ticking and could
        /// restart a closed hub that reports Disconnected.
        /// </summary>
        protected override void OnStop()
        {

            try
            {
                if (serviceHost != null)
                {
                    serviceHost.Close();
                    varglobal.ini.IniWriteValue("SERVICE", "LastStop", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    JobScheduler.Stop();
                    serviceHost = null;
                    Utilities.log("Service Stopped successfully");

                    if (hubClient != null)
                    {
                        hubClient.CloseHub();
                        Utilities.log("Hub stopped successfully");
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.log("Error while stopping service");
                Utilities.log("Message: " + Regex.Replace(ex.Message ?? "", @"\r\n?|\n", ""));
                Utilities.log("StackTrace: " + Regex.Replace(ex.StackTrace ?? "", @"\r\n?|\n", ""));
                Utilities.log("InnerException: " + Regex.Replace(ex.InnerException != null ? ex.InnerException.Message : "", @"\r\n?|\n", ""));
            }

        }

        /// <summary>
        /// Only logs; the host, scheduler, hub and timer all keep running while paused.
        /// </summary>
        protected override void OnPause()
        {
            Utilities.log("Paused");
            base.OnPause();
        }

        protected override void OnContinue()
        {
            Utilities.log("Continued");
            base.OnContinue();
        }

        /// <summary>
        /// Repeats the OnStop teardown, then calls the base handler; skipped entirely when no host
        /// is open.
        /// </summary>
        protected override void OnShutdown()
        {
            Utilities.log("Shutting down...");
            try
            {
                if (serviceHost != null)
                {
                    serviceHost.Close();
                    varglobal.ini.IniWriteValue("SERVICE", "LastStop", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    JobScheduler.Stop();
                    serviceHost = null;
                    Utilities.log("Service Stopped successfully");

                    if (hubClient != null)
                    {
                        hubClient.CloseHub();
                        Utilities.log("Hub stopped successfully");
                    }
                }

                base.OnShutdown();
            }
            catch (Exception ex)
            {
                Utilities.log("Error while stopping service");
                Utilities.log("Message: " + Regex.Replace(ex.Message ?? "", @"\r\n?|\n", ""));
                Utilities.log("StackTrace: " + Regex.Replace(ex.StackTrace ?? "", @"\r\n?|\n", ""));
                Utilities.log("InnerException: " + Regex.Replace(ex.InnerException != null ? ex.InnerException.Message : "", @"\r\n?|\n", ""));
            }
        }



    }
}
