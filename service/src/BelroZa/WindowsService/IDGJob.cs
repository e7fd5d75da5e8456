/*
 * Runs one periodic agent cycle for Quartz. After a random delay it reads the computer id from the
 * ini file, and only when one is set does it do the rest: send a keepalive, stop the service if
 * the computer is blacklisted, record update status, apply a pending remote command, check disk
 * and memory health, send system info and keep the SignalR hub client alive. Each HTTP step
 * follows one pattern: build a fresh WebConsoleClient and call the task; on Unauthorized, dispose
 * it, log in again with the stored license and repeat the call once with a new client. State
 * passes between the steps through static varglobal fields, and any exception ends the cycle and
 * is only logged.
 */
using Quartz;
using System.Threading.Tasks;
using service.Utility;
using Methods = service.Methods;
using System.Net;
using service;
using service.Infrastructure;
using System;
using System.Threading;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using SignalRClientConsole.HubClients;
using Microsoft.AspNet.SignalR.Client.Http;
using Microsoft.AspNet.SignalR.Client.Transports;



namespace BelroZa.WindowsService
{
    public class IDGJob : IJob
    {
        /// <summary>
        /// Quartz calls this each time the trigger fires. The catch below takes every exception, so
        /// none reaches the scheduler, and a failure in one step skips only the remaining steps of
        /// this cycle.
        /// </summary>
        public async Task Execute(IJobExecutionContext context)
        {
            bool? ir_command_result;
            try
            {
                Utilities.log("IxlebexConsoleAgent KeepAlive called");

                // Random interval between 0 and 60 sec
                Random r = new Random();
                // The upper bound of Next is exclusive, so the delay is 0 to 59 whole seconds, and
                // Thread.Sleep blocks the worker thread instead of awaiting.
                int randomInterval = r.Next(0, 60);
                Thread.Sleep(TimeSpan.FromSeconds(randomInterval));

                //Valore letto da ini
                varglobal.id_computer = varglobal.ini.IniReadValue("SETTINGS", "id_computer", "");
                // A missing or empty id skips the whole cycle, including health checks and hub
                // handling.
                if (varglobal.id_computer != null && varglobal.id_computer != "")
                {   

                    IxlebexRemoteFunctions.RefreshIR_IV(false);

                    //Create client and execute the task
                    WebConsoleClientHandler c_handler = new WebConsoleClientHandler();
                    var APIclient = new WebConsoleClient(c_handler.Create());
                    // The response is kept only for the status check below; isBlacklisted is
                    // tested right after this call.
                    var response = await Methods.Methods.PeriodicTask(APIclient, 1);

                    //Computer id found in the blacklist
                    if (varglobal.isBlacklisted == true)
                    {
                        // A blacklisted computer ends the cycle here, before update status,
                        // commands, health checks or the hub step run.
                        DisableService();
                        return;
                    }

                    //Unauthorized response received
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // The rejected client is disposed before logging in again, so the retry
                        // uses a handler created after LicenseLogin.
                        APIclient.Dispose();

                        //Log off and log in again with the current license
                        string licenseid = varglobal.ini.IniReadValue("ACCESS", "license", "");
                        await Methods.Methods.LicenseLogin(licenseid, 2);

                        //Retry the task
                        c_handler = new WebConsoleClientHandler();
                        APIclient = new WebConsoleClient(c_handler.Create());
                        // The retry runs once and its response is not inspected; the only change
                        // from the first call is the second argument, 2 instead of 1.
                        await Methods.Methods.PeriodicTask(APIclient, 2);
                    }
                    APIclient.Dispose();

                    // Any difference between the two version values writes "no", for example an
                    // older running version against a newer current release; only equality writes
                    // "yes".
                    if (varglobal.agentSVCversion != varglobal.agent_current_release_version)    
                    {
                        varglobal.ini.IniWriteValue("UPDATE", "isUpdated", "no");
                    }
                    else
                    {
                        varglobal.ini.IniWriteValue("UPDATE", "isUpdated", "yes");
                    }
                
                    //Apply IxlebexRemote/IxlebexVNC command
                    string command_description = "";
                    // Only a true result leads to the follow-up keepalive; both false and null
                    // skip it.
                    ir_command_result = IxlebexRemoteCommands.ApplyCommand(varglobal.command_remote, command_description);

                    //Command applied correctly
                    if (ir_command_result == true)
                    {
                        Utilities.log("IR Command Executed: " + varglobal.command_remote.ToString());

                        //Wait for the execution for some seconds and call a keepalive

                        Thread.Sleep(10 * 1000);
                        // After the 10 second wait the remote state is refreshed again, so the
                        // second keepalive reports the state after the command ran.
                        IxlebexRemoteFunctions.RefreshIR_IV(false);

                        c_handler = new WebConsoleClientHandler();
                        APIclient = new WebConsoleClient(c_handler.Create());
                        response = await Methods.Methods.PeriodicTask(APIclient, 1);

                        //Unauthorized response received
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            APIclient.Dispose();

                            //Log off and log in again with the current license
                            string licenseid = varglobal.ini.IniReadValue("ACCESS", "license", "");
                            await Methods.Methods.LicenseLogin(licenseid, 2);

                            //Retry the task
                            c_handler = new WebConsoleClientHandler();
                            APIclient = new WebConsoleClient(c_handler.Create());
                            await Methods.Methods.PeriodicTask(APIclient, 2);
                        }
                        APIclient.Dispose();
                    }

                    //HD health check
                    varglobal.disksLayout = service.ITFunctions.Disk.GetDisksLayout(true);

                    //RAM health check                    
                    varglobal.ramFlag = service.ITFunctions.PhysicalMemory.IsMemoryOverload();
                    // The memory flag is kept in varglobal and also persisted to the ini file
                    // under SYS_HEALTH.
                    varglobal.ini.IniWriteValue("SYS_HEALTH", "MEM_OL", varglobal.ramFlag.ToString());

                    Utilities.log("IxlebexConsoleAgent SysKeepAlive called");

                    //Random interval between 0 and 30 sec
                    r = new Random();
                    // This second delay is 0 to 29 seconds, so the two random sleeps add at most
                    // 88 seconds to a cycle, or 98 when a command was applied.
                    randomInterval = r.Next(0, 30);
                    Thread.Sleep(TimeSpan.FromSeconds(randomInterval));

                    //Create client and execute the task
                    c_handler = new WebConsoleClientHandler();
                    var sysAPIclient = new WebConsoleClient(c_handler.Create());
                    // The system-info call gets the same Unauthorized handling as the keepalive:
                    // dispose, log in with the stored license, then retry once with mode 2.
                    var sys_response = await Methods.Methods.SysInfoTask(sysAPIclient, 1);

                    //Unauthorized response received
                    if (sys_response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        sysAPIclient.Dispose();

                        //Log off and log in again with the current license
                        string licenseid = varglobal.ini.IniReadValue("ACCESS", "license", "");
                        await Methods.Methods.LicenseLogin(licenseid, 2);

                        //Retry the task
                        c_handler = new WebConsoleClientHandler();
                        sysAPIclient = new WebConsoleClient(c_handler.Create());
                        await Methods.Methods.SysInfoTask(sysAPIclient, 2);
                    }
                    sysAPIclient.Dispose();


                    //SignalR operations

                    //First time: initialize hub using the connection string launching the JOB (Start Execute) routine


                    if (BelroZaService.hubClient == null)
                    {
                        // On the first cycle the hub client is only created here. The
                        // refresh-interval check in the else branch runs only from later cycles
                        // on.
                        BelroZaService.hubClient = new MyHubClient();
                    }
                    else
                    {   

                        //Check if hub needs to be refreshed: every 12 hours
                        if (DateTime.Now - varglobal.dt_lastHubRefresh > varglobal.timespan_hubRefresh)
                        {
                            Utilities.log("Refreshing ConsoleHub after 12 hours.");

                            //Clean up the old instance of hub
                            if (BelroZaService.hubClient != null)
                            {
                                Utilities.log("Closing current instance of hub...");

                                // The code first tries to restart the existing instance. If
                                // closing or starting it throws, a new MyHubClient replaces it and
                                // is started, and the refresh time is set on either path. An
                                // exception from that second StartHub goes to the outer catch with
                                // the old refresh time, so the next cycle tries again.
                                try
                                {
                                    BelroZaService.hubClient.CloseHub();

                                    BelroZaService.hubClient.StartHub();

                                    Utilities.log("ConsoleHub refreshed correctly.");

                                    varglobal.dt_lastHubRefresh = DateTime.Now;
                                }
                                catch (Exception e)
                                {
                                    Utilities.log("Closing hub gave this error: " + e.Message);
                                    Utilities.log("Creating new hub...");

                                    BelroZaService.hubClient = new MyHubClient();

                                    BelroZaService.hubClient.StartHub();

                                    Utilities.log("ConsoleHub refreshed correctly.");

                                    varglobal.dt_lastHubRefresh = DateTime.Now;
                                }
                         
                            }
                        }

                    }

                    GC.Collect();
                }

            }
            catch (Exception ex)
            {
                // Line breaks are stripped so that the message, stack trace and inner message each
                // land on a single log line; a null part logs as empty.
                Utilities.log("Message: " + Regex.Replace(ex.Message != null ? ex.Message : "", @"\r\n?|\n", ""));
                Utilities.log("StackTrace: " + Regex.Replace(ex.StackTrace != null ? ex.StackTrace : "", @"\r\n?|\n", ""));
                Utilities.log("InnerException: " + Regex.Replace(ex.InnerException != null ? ex.InnerException.Message : "", @"\r\n?|\n", ""));
            }
        }

        /// <summary>
        /// Returns true once the service is set to Disabled and asked to stop. It returns false
        /// after logging any exception, and Execute ignores the result.
        /// </summary>
        public static bool DisableService()
        {
            try
            {
                ServiceController svc = Utilities.GetServiceInstalled("QuadaLio");
                // The start mode is set to Disabled before stopping, so the service cannot simply
                // be started again afterwards.
                ServiceHelper.ChangeStartMode(svc, System.ServiceProcess.ServiceStartMode.Disabled);
                svc.Stop();

                return true;
            }
            catch (Exception ex)
            {
                Utilities.log("Errors in disabling service due to blacklist.");
                Utilities.log("ErrorMessage: " + ex.Message);
                Utilities.log("ErrorStackTrace: " + ex.StackTrace);
                Utilities.log("ErrorSource: " + ex.Source);

                return false;
            }
        }

    }
}
