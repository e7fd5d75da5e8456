using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using service.Infrastructure;
using service.Utility;

namespace service.Methods
{
    /// <summary>
    /// The web console calls behind the WCF operations and the keep-alive job. Each returns the
    /// console's response for the caller to check: an Unauthorized answer is retried by the caller
    /// after a new LicenseLogin, and the attempt number only goes into the log.
    /// </summary>
    public class Methods
    {
        /// <summary>
        /// Logs in with the licence. On success the access token is kept encrypted, in memory and
        /// in ACCESS Token, with the key WebConsoleClient decrypts it with.
        /// </summary>
        public static async Task<HttpResponseMessage> LicenseLogin(string license, int attempt)
        {
            Utilities.log("License login, attempt n. " + attempt);
            var formContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("grant_type", "password"),
                new KeyValuePair<string, string>("username", license),
                new KeyValuePair<string, string>("password", Utilities.GetMachineGuid())
            });
            // No token exists yet, so the client has no Authorization header.
            var client = new HttpClient(new WebConsoleClientHandler().Create()) { BaseAddress = WebConsoleClient.ConsoleUri };
            HttpResponseMessage response = await client.PostAsync(client.BaseAddress + "token", formContent);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                LoginModels.LoginOutput reply = await response.Content.ReadAsAsync<LoginModels.LoginOutput>();
                varglobal.access_token = EncryptHashClass.AES128_Encrypt(reply.access_token, "CRYPTING_KEY_PLACEHOLDER" + Utilities.GetMachineGuid().Replace("-", ""));
                varglobal.ini.IniWriteValue("ACCESS", "Token", varglobal.access_token);
                varglobal.ini.IniWriteValue("ACCESS", "license", license);
                varglobal.ini.IniWriteValue("ACCESS", "username", reply.userName);
                varglobal.ini.IniWriteValue("ACCESS", "Logged", "YES");
            }
            else if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                Utilities.CreateApiException(response);
            }
            formContent.Dispose();
            client.Dispose();
            return response;
        }

        /// <summary>
        /// The keep-alive: reports this PC and the remote tool's state read by RefreshIR_IV, and
        /// hands the console's reply to cronTask_replyReader.
        /// </summary>
        public static async Task<HttpResponseMessage> PeriodicTask(WebConsoleClient client, int attempt)
        {
            Utilities.log("KeepAlive sent, attempt n. " + attempt);
            var formContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("id_computer", varglobal.id_computer),
                new KeyValuePair<string, string>("machine_guid", varglobal.ini.IniReadValue("SETTINGS", "machine_guid", "")),
                new KeyValuePair<string, string>("mac_address", varglobal.ini.IniReadValue("SETTINGS", "mac_address", "")),
                new KeyValuePair<string, string>("agent_version", varglobal.agentSVCversion),
                new KeyValuePair<string, string>("code_remote", varglobal.id_remote),
                new KeyValuePair<string, string>("dt_lastkeepalive_remote", varglobal.chka),
                new KeyValuePair<string, string>("installed_remote", varglobal.installed_remote),
                new KeyValuePair<string, string>("connected_remote", String.IsNullOrEmpty(varglobal.chco) ? "0" : varglobal.chco)
            });
            HttpResponseMessage response = await client.PutAsync(client.BaseAddress + "api/computers/keepalive/" + varglobal.id_computer, formContent);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                ComputerModel reply = await response.Content.ReadAsAsync<ComputerModel>();
                Utilities.cronTask_replyReader(reply);
            }
            else if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                Utilities.CreateApiException(response);
            }
            formContent.Dispose();
            return response;
        }

        /// <summary>
        /// Sends the inventory held in varglobal. Parts that could not be read (WMI is missing off
        /// Windows) go as empty values.
        /// </summary>
        public static async Task<HttpResponseMessage> SysInfoTask(WebConsoleClient client, int attempt)
        {
            Utilities.log("SysInfo sent, attempt n. " + attempt);
            var si = varglobal.systemInformation;
            var ss = varglobal.securityStatus;
            var formContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("id_computer", varglobal.id_computer),
                new KeyValuePair<string, string>("computer_name", si?.ComputerName),
                new KeyValuePair<string, string>("os_name", si?.OSName),
                new KeyValuePair<string, string>("os_version", si?.OSVersion),
                new KeyValuePair<string, string>("os_architecture", si?.OSArchitecture),
                new KeyValuePair<string, string>("manufacturer", si?.Manufacturer),
                new KeyValuePair<string, string>("model", si?.Model),
                new KeyValuePair<string, string>("antivirus_name", ss?.AntivirusName),
                new KeyValuePair<string, string>("antivirus_state", ss?.AntivirusState),
                new KeyValuePair<string, string>("disks", varglobal.disksLayout != null ? varglobal.disksLayout.ToString() : ""),
                new KeyValuePair<string, string>("disk_alert", varglobal.DiskAlert),
                new KeyValuePair<string, string>("mem_ol", varglobal.ramFlag.ToString())
            });
            HttpResponseMessage response = await client.PostAsync(client.BaseAddress + "api/computers/sysinfo/" + varglobal.id_computer, formContent);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                Utilities.CreateApiException(response);
            }
            formContent.Dispose();
            return response;
        }

        /// <summary>
        /// Forwards a backup notification; the reply names the workgroup the console has the PC in.
        /// </summary>
        public static async Task<HttpResponseMessage> PostBackup(WebConsoleClient client, FormUrlEncodedContent formContent, int attempt)
        {
            Utilities.log("Backup notification sent, attempt n. " + attempt);
            HttpResponseMessage response = await client.PostAsync(client.BaseAddress + "api/ixlebex/backup", formContent);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                IxlebexBackupPostResponse reply = await response.Content.ReadAsAsync<IxlebexBackupPostResponse>();
                varglobal.ini.IniWriteValue("SETTINGS", "wg_name", reply.wg_name);
                varglobal.ini.IniWriteValue("SETTINGS", "id_workgroup", reply.wg_id);
            }
            else if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                Utilities.CreateApiException(response);
            }
            return response;
        }

        public static async Task<HttpResponseMessage> GetComputer(WebConsoleClient client, string id_computer)
        {
            HttpResponseMessage response = await client.GetAsync(client.BaseAddress + "api/computers/" + id_computer);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                StoreComputer(await response.Content.ReadAsAsync<ComputerModel>());
            }
            else if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                Utilities.CreateApiException(response);
            }
            return response;
        }

        /// <summary>
        /// Registers this PC in the workgroup stored in SETTINGS. The console answers Created for
        /// a new PC and OK for one it already knows by its machine_guid.
        /// </summary>
        public static async Task<HttpResponseMessage> PostComputer(WebConsoleClient client)
        {
            var formContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("name", Environment.MachineName),
                new KeyValuePair<string, string>("machine_guid", varglobal.ini.IniReadValue("SETTINGS", "machine_guid", "")),
                new KeyValuePair<string, string>("mac_address", varglobal.ini.IniReadValue("SETTINGS", "mac_address", "")),
                new KeyValuePair<string, string>("id_workgroup", varglobal.ini.IniReadValue("SETTINGS", "id_workgroup", "")),
                new KeyValuePair<string, string>("note", varglobal.ini.IniReadValue("SETTINGS", "pc_notes", "")),
                new KeyValuePair<string, string>("windowsversion", Environment.OSVersion.VersionString),
                new KeyValuePair<string, string>("agent_version", varglobal.agentSVCversion)
            });
            HttpResponseMessage response = await client.PostAsync(client.BaseAddress + "api/computers", formContent);
            if (response.StatusCode == HttpStatusCode.Created || response.StatusCode == HttpStatusCode.OK)
            {
                StoreComputer(await response.Content.ReadAsAsync<ComputerModel>());
            }
            else if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                Utilities.CreateApiException(response);
            }
            formContent.Dispose();
            return response;
        }

        public static async Task<HttpResponseMessage> GetWorkgroup(WebConsoleClient client, string id_workgroup)
        {
            HttpResponseMessage response = await client.GetAsync(client.BaseAddress + "api/workgroups/" + id_workgroup);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                StoreWorkgroup(await response.Content.ReadAsAsync<WorkgroupModel>());
            }
            else if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                Utilities.CreateApiException(response);
            }
            return response;
        }

        /// <summary>
        /// Puts this PC in the named workgroup, which the console creates when it is missing
        /// (Created) and refuses when it is inactive (NotFound). On a first registration the PC has
        /// no id yet and only the workgroup is stored.
        /// </summary>
        public static async Task<HttpResponseMessage> PutComputerInWg(WebConsoleClient client, string wg_name, string first_registration)
        {
            var formContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("wg_name", wg_name),
                new KeyValuePair<string, string>("first_registration", first_registration),
                new KeyValuePair<string, string>("id_computer", varglobal.ini.IniReadValue("SETTINGS", "id_computer", ""))
            });
            HttpResponseMessage response = await client.PutAsync(client.BaseAddress + "api/computers/workgroup", formContent);
            if (response.StatusCode == HttpStatusCode.Created || response.StatusCode == HttpStatusCode.OK)
            {
                StoreWorkgroup(await response.Content.ReadAsAsync<WorkgroupModel>());
            }
            else if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                Utilities.CreateApiException(response);
            }
            formContent.Dispose();
            return response;
        }

        /// <summary>
        /// Forwards Ixlebex Backup's data and stores the commands the console has for it and its
        /// jobs, where Ixlebex Backup reads them. Returns the status text.
        /// </summary>
        public static async Task<string> IB_Refresh(WebConsoleClient client, string ibdata, int attempt)
        {
            Utilities.log("IB_Refresh sent, attempt n. " + attempt);
            var formContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("id_computer", varglobal.ini.IniReadValue("SETTINGS", "id_computer", "")),
                new KeyValuePair<string, string>("ibdata", ibdata)
            });
            HttpResponseMessage response = await client.PutAsync(client.BaseAddress + "api/ixlebex/backup/refresh", formContent);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                JobsModels.IBComputerData reply = await response.Content.ReadAsAsync<JobsModels.IBComputerData>();
                varglobal.ini.IniWriteValue("IHS_REFRESH", "command_backup", reply.command_backup);
                foreach (JobsModels.JobsInPcModel job in reply.jobs_list ?? new List<JobsModels.JobsInPcModel>())
                {
                    varglobal.ini.IniWriteValue("IB_JOBS", job.local_guid, job.command + "|" + job.scheduling);
                }
            }
            else if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                Utilities.CreateApiException(response);
            }
            formContent.Dispose();
            return response.StatusCode.ToString();
        }

        public static async Task<HttpResponseMessage> PutJob(WebConsoleClient client, string job_localguid, string scheduling, string computer_id)
        {
            var formContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("id_computer", computer_id),
                new KeyValuePair<string, string>("scheduling", scheduling)
            });
            HttpResponseMessage response = await client.PutAsync(client.BaseAddress + "api/jobs/" + job_localguid, formContent);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                Utilities.CreateApiException(response);
            }
            formContent.Dispose();
            return response;
        }

        /// <summary>
        /// The refresh OnStart queues on the first start after an update: a keep-alive and a
        /// system-info report, as PTask sends them.
        /// </summary>
        public static Task RefreshInfoTask()
        {
            Utilities.log("Post-update refresh.");
            return new BelroZa.WindowsService.IHS_InterfaceService().PTask();
        }

        private static void StoreComputer(ComputerModel reply)
        {
            varglobal.ini.IniWriteValue("SETTINGS", "id_computer", reply.id);
            varglobal.ini.IniWriteValue("SETTINGS", "id_workgroup", reply.id_workgroup);
            varglobal.ini.IniWriteValue("SETTINGS", "wg_name", reply.name_workgroup);
            varglobal.ini.IniWriteValue("SETTINGS", "machine_guid", reply.machine_guid);
            varglobal.ini.IniWriteValue("SETTINGS", "mac_address", reply.mac_address);
            varglobal.ini.IniWriteValue("SETTINGS", "pc_notes", reply.note);
            varglobal.ini.IniWriteValue("SETTINGS", "service_backup", reply.service_backup.ToString());
            varglobal.ini.IniWriteValue("SETTINGS", "service_remote", reply.service_remote.ToString());
        }

        private static void StoreWorkgroup(WorkgroupModel wg)
        {
            varglobal.ini.IniWriteValue("SETTINGS", "id_workgroup", wg.Id);
            varglobal.ini.IniWriteValue("SETTINGS", "wg_name", wg.Name);
            varglobal.ini.IniWriteValue("SETTINGS", "wg_status", wg.status);
        }
    }
}
