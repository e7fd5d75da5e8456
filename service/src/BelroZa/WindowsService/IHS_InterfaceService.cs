/*
 * Exposes the service's IHS_Interface operations: four arithmetic helpers plus async calls that
 * pass local requests to a web console API and report each outcome as a string. Most networked
 * methods first read the IHS_REFRESH status from the shared INI file in varglobal and return
 * BLACKLISTED when it is BL. They then build a fresh WebConsoleClient from a new
 * WebConsoleClientHandler, send one request and usually return the HTTP status name, such as OK or
 * Unauthorized. Several retry once after an Unauthorized reply: they log in again with the stored
 * license through Methods.LicenseLogin and build a new client. Replies are written back into
 * SETTINGS keys that later calls read, so PostRemote, PutJob and PTask return early or do nothing
 * until an id_computer value has been stored.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;
using System.Threading.Tasks;
using Methods = service.Methods;
using service.Infrastructure;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using service.Utility;

namespace BelroZa.WindowsService
{
    /// <summary>
    /// Holds no instance state. All shared data lives in static varglobal fields, the INI file they
    /// wrap and BelroZaService.hubClient, so each call sees what earlier calls and other parts of
    /// the service have stored.
    /// </summary>
    public class IHS_InterfaceService : IHS_Interface
    {
        /// <summary>
        /// The arithmetic methods use plain double math and touch no shared state or network.
        /// </summary>
        public double Add(double n1, double n2)
        {
            return n1 + n2;
        }

        public double Subtract(double n1, double n2)
        {
            return n1 - n2;
        }

        public double Multiply(double n1, double n2)
        {
            return n1 * n2;
        }

        public double Divide(double n1, double n2)
        {
            // Double division never throws: Divide(1, 0) gives positive infinity and Divide(0, 0)
            // gives NaN, which callers must check for themselves.
            return n1 / n2;
        }

        // PayLoad Sections

        public async Task<string> Get()
        {
            // The status is upper-cased before comparing, so bl, Bl and BL all block the call. A
            // missing key yields the empty default and lets the call proceed. This check sits
            // outside the try, so an INI read failure here leaves the method as a faulted task
            // rather than SERVICE_EXCEPTION.
            if (varglobal.ini.IniReadValue("IHS_REFRESH", "status", "").ToUpper() == "BL")
            {
                return "BLACKLISTED";
            }
            try
            {
                // Every field is a fixed literal; none comes from a parameter or the INI file, so
                // each call posts the same body.
                var formContent = new FormUrlEncodedContent(new[]
                {
                   new KeyValuePair<string, string>("username", "Test1"),
                   new KeyValuePair<string, string>("firstname", "Utente1"),
                   new KeyValuePair<string, string>("lastname", "Test"),
                   new KeyValuePair<string, string>("company", "Sample Company Ltd"),
                   new KeyValuePair<string, string>("email", "utente1@mail.example"),
                   new KeyValuePair<string, string>("password", "<PASSWORD>"),
                   new KeyValuePair<string, string>("confirmpassword", "<PASSWORD>"),
                   new KeyValuePair<string, string>("role", "User"),
                   new KeyValuePair<string, string>("status", "Active")
                });
                WebConsoleClientHandler c_handler = new WebConsoleClientHandler();
                var client = new WebConsoleClient(c_handler.Create());
                // The route is joined to BaseAddress by plain string concatenation, so a base
                // address that carries a path needs a trailing slash for the route to land under
                // it.
                HttpResponseMessage response = await client.PostAsync(client.BaseAddress + $"api/accounts/users/", formContent);
                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    // A 400 reply is passed to CreateApiException. If that call returns normally,
                    // the method still returns BadRequest and no settings are written.
                    Utilities.CreateApiException(response);
                }
                else
                {
                    // Every status other than 400 reaches this parse, including other error codes.
                    // A body that cannot be read as a ComputerModel throws into the catch, and the
                    // method then returns SERVICE_EXCEPTION.
                    ComputerModel reply = await response.Content.ReadAsAsync<ComputerModel>();
                    // These six SETTINGS keys are read back later: PostBackup forwards
                    // mac_address, id_computer, id_workgroup and the fallback machine_guid, and
                    // PostRemote, PutJob and PTask need id_computer. The two service flags are
                    // stored through ToString.
                    varglobal.ini.IniWriteValue("SETTINGS", "id_workgroup", reply.id_workgroup);
                    varglobal.ini.IniWriteValue("SETTINGS", "id_computer", reply.id);
                    varglobal.ini.IniWriteValue("SETTINGS", "mac_address", reply.mac_address);
                    varglobal.ini.IniWriteValue("SETTINGS", "machine_guid", reply.machine_guid);
                    varglobal.ini.IniWriteValue("SETTINGS", "service_backup", reply.service_backup.ToString());
                    varglobal.ini.IniWriteValue("SETTINGS", "service_remote", reply.service_remote.ToString());
                }
                client.Dispose();
                // The client is disposed first. Only the already received status code is read
                // afterwards, which needs no open connection.
                return response.StatusCode.ToString();
            }
            catch (System.Exception exc)
            {
                // The regex removes CRLF, lone CR and lone LF, so "a\r\nb" logs as "ab" and each
                // entry stays on one log line. Null message, trace or inner exception become empty
                // strings. The same three-line logging pattern is repeated in the other catch
                // blocks.
                Utilities.log("Message: " + Regex.Replace(exc.Message ?? "", @"\r\n?|\n", ""));
                Utilities.log("StackTrace: " + Regex.Replace(exc.StackTrace ?? "", @"\r\n?|\n", ""));
                Utilities.log("InnerException: " + Regex.Replace(exc.InnerException != null ? exc.InnerException.Message : "", @"\r\n?|\n", ""));
                return "SERVICE_EXCEPTION";
            }
        }

        public async Task<string> Login(string license)
        {
            try
            {
                Utilities.log("Login called");
                // Unlike in Get, the blacklist check sits inside the try, so a failure while
                // reading the INI file is logged and turned into SERVICE_EXCEPTION.
                if (varglobal.ini.IniReadValue("IHS_REFRESH", "status", "").ToUpper() == "BL")
                {
                    return "BLACKLISTED";
                }
                // The using block disposes the response once its status name has been taken. This
                // first-attempt login passes 1 as the second argument, while the re-login calls in
                // the retry paths pass 2.
                using (HttpResponseMessage response = await Methods.Methods.LicenseLogin(license, 1))
                {
                    return response.StatusCode.ToString();
                }
            }
            catch (System.Exception exc)
            {
                Utilities.log("Message: " + Regex.Replace(exc.Message ?? "", @"\r\n?|\n", ""));
                Utilities.log("StackTrace: " + Regex.Replace(exc.StackTrace ?? "", @"\r\n?|\n", ""));
                Utilities.log("InnerException: " + Regex.Replace(exc.InnerException != null ? exc.InnerException.Message : "", @"\r\n?|\n", ""));
                return "SERVICE_EXCEPTION";
            }
        }

        public async Task<string> PostBackup(string ixlebex_call)
        {
            // Checks an encrypted payload, appends this machine's identity fields, re-encrypts it
            // and posts it, with one re-login retry on Unauthorized. A payload that fails the
            // check gets Unauthorized back without any network call.
            Utilities.log("BackupNotificationSending function called");
            if (varglobal.ini.IniReadValue("IHS_REFRESH", "status", "").ToUpper() == "BL")
            {
                return "BLACKLISTED";
            }
            bool c_check = false;
            // The live machine GUID wins. The stored SETTINGS machine_guid is used only when the
            // lookup returns null or an empty string.
            string machine_guid = Utilities.GetMachineGuid();
            if (machine_guid == null || machine_guid == "")
            {
                machine_guid = varglobal.ini.IniReadValue("SETTINGS", "machine_guid", "");
            }
            // Each of these reads defaults to empty, so a missing key becomes an empty field in
            // the forwarded payload rather than an error.
            string mac_address = varglobal.ini.IniReadValue("SETTINGS", "mac_address", "");
            string id_computer = varglobal.ini.IniReadValue("SETTINGS", "id_computer", "");
            string name_workgroup = varglobal.ini.IniReadValue("SETTINGS", "wg_name", "");
            string licenseid = varglobal.ini.IniReadValue("ACCESS", "license", "");
            string id_workgroup = varglobal.ini.IniReadValue("SETTINGS", "id_workgroup", "");

            string ixlebex_call_dec = "";
            // A payload that cannot be decrypted or has too few fields fails the check.
            try
            {
                ixlebex_call_dec = EncryptHashClass.AES128_Decrypt(ixlebex_call, "<AES_KEY>");
                // The check passes when field 0 equals the MD5 of field 5, the literal 5 and field
                // 12. For example, with field 5 = abc and field 12 = xyz, the hash input is
                // abc5xyz. Field 12 is the highest index read, so a valid payload has at least 13
                // fields.
                if (Utilities.HashMD5(ixlebex_call_dec.Split('|')[5] + "5" + ixlebex_call_dec.Split('|')[12]) == ixlebex_call_dec.Split('|')[0])
                {
                    c_check = true;
                }
            }
            catch (System.Exception exc)
            {
                // Only the message is logged on this path. c_check stays false, which leads to the
                // Unauthorized return at the end.
                Utilities.log("Message: " + Regex.Replace(exc.Message ?? "", @"\r\n?|\n", ""));
            }
            if (c_check)
            {
                // Six values are appended, each after a pipe, in the order machine_guid,
                // mac_address, id_computer, wg_name, license, id_workgroup. A 13-field payload
                // therefore goes out with 19 fields, and empty settings still add their
                // separators.
                string ixlebex_call_dec_app = ixlebex_call_dec + "|" + machine_guid + "|" + mac_address + "|" + id_computer + "|" + name_workgroup + "|" + licenseid + "|" + id_workgroup;
                // The same key as the decryption above is used, so the server side reads the
                // result with that one key.
                string ixlebex_call_rec = EncryptHashClass.AES128_Encrypt(ixlebex_call_dec_app, "<AES_KEY>");
                try
                {
                    var formContent = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("ixlebex_call", ixlebex_call_rec)
                    });
                    WebConsoleClientHandler c_handler = new WebConsoleClientHandler();
                    var APIclient = new WebConsoleClient(c_handler.Create());

                    var response = await Methods.Methods.PostBackup(APIclient, formContent, 1);
                    // On 401 the first client is disposed and LicenseLogin runs with the license
                    // read at the top of the method, before one retry on a new client.
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        APIclient.Dispose();
                        await Methods.Methods.LicenseLogin(licenseid, 2);
                        c_handler = new WebConsoleClientHandler();
                        APIclient = new WebConsoleClient(c_handler.Create());
                        // The retry gets its own content object carrying the same re-encrypted
                        // value rather than resending the first one.
                        formContent = new FormUrlEncodedContent(new[]
                        {
                            new KeyValuePair<string, string>("ixlebex_call", ixlebex_call_rec)
                        });
                        response = await Methods.Methods.PostBackup(APIclient, formContent, 2);
                    }
                    formContent.Dispose();
                    APIclient.Dispose();
                    // Whatever the retry returns, including a second Unauthorized, is reported as
                    // is; there is no further attempt.
                    return response.StatusCode.ToString();
                }
                catch (System.Exception exc)
                {
                    Utilities.log("Message: " + Regex.Replace(exc.Message ?? "", @"\r\n?|\n", ""));
                    Utilities.log("StackTrace: " + Regex.Replace(exc.StackTrace ?? "", @"\r\n?|\n", ""));
                    Utilities.log("InnerException: " + Regex.Replace(exc.InnerException != null ? exc.InnerException.Message : "", @"\r\n?|\n", ""));
                    return "SERVICE_EXCEPTION";
                }
            }
            else
            {
                // Returns the same text that a server-side 401 produces through
                // StatusCode.ToString, so callers cannot tell a failed local check from a server
                // refusal by the string alone.
                return "Unauthorized";
            }
        }
        // IXLEBEX REMOTE PAYLOAD SECTION
        public async Task<string> PostRemote(string ixlebex_call)
        {
            // Reports this machine's remote-access state with a PUT to api/ixlebex/remote. Unlike
            // most other server calls here, it has no re-login retry on Unauthorized.
            Utilities.log("IxlebexRemote action received.");
            if (varglobal.ini.IniReadValue("IHS_REFRESH", "status", "").ToUpper() == "BL")
            {
                return "BLACKLISTED";
            }
            // The shared varglobal.id_computer is overwritten from the INI file on each call. When
            // it is empty, the method returns NOPCID before the key refresh or any request.
            varglobal.id_computer = varglobal.ini.IniReadValue("SETTINGS", "id_computer", "");
            if (varglobal.id_computer == null || varglobal.id_computer == "")
                return "NOPCID";

            // REFRESH VAR IV_KEY AND IR_KEY to READ FROM CONTROL CENTER AND REWRITE.
            IxlebexRemoteFunctions.RefreshIR_IV(true);

            // The installed flag is sent as the string 1 or 0 in the service_remote form field.
            string remoteSVC_isInstalled = "0";
            if (varglobal.service_remote_ISinstalled)
            {
                remoteSVC_isInstalled = "1";
            }

            string chln = "";
            try
            {
                // The key is the Windows machine GUID with a fixed suffix appended. On any failure
                // only EWDK is logged, chln stays empty and the request below is still sent with
                // an empty chln field.
                chln = EncryptHashClass.AES128_Decrypt(varglobal.chln, varglobal.windowsMachineGuid + "X2");
            }
            catch
            {
                Utilities.log("EWDK");
            }
            try
            {
                // The viewonly and connected fields are sent as 0 when their varglobal values are
                // null or empty. All the other fields are sent as they stand.
                var formContent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("id_computer", varglobal.id_computer),
                    new KeyValuePair<string, string>("service_remote", remoteSVC_isInstalled),
                    new KeyValuePair<string, string>("code_remote", varglobal.id_remote),
                    new KeyValuePair<string, string>("dt_lastkeepalive_remote", varglobal.chka),
                    new KeyValuePair<string, string>("chln",                    chln),
                    new KeyValuePair<string, string>("path_remote",             varglobal.chfp),
                    new KeyValuePair<string, string>("version_remote",          varglobal.chpv),
                    new KeyValuePair<string, string>("gateway_address_remote",  varglobal.chga),
                    new KeyValuePair<string, string>("viewonly_remote", String.IsNullOrEmpty(varglobal.remote_viewonly) ? "0" : varglobal.remote_viewonly),
                    new KeyValuePair<string, string>("username_client_remote",  varglobal.clac),
                    new KeyValuePair<string, string>("installed_remote",        varglobal.installed_remote),
                    new KeyValuePair<string, string>("connected_remote",        String.IsNullOrEmpty(varglobal.chco) ? "0" : varglobal.chco)
                });
                WebConsoleClientHandler c_handler = new WebConsoleClientHandler();
                var APIclient = new WebConsoleClient(c_handler.Create());
                
                var response = await APIclient.PutAsync(APIclient.BaseAddress + $"api/ixlebex/remote", formContent);
                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    // A 400 is handed to CreateApiException and returned right away, so the page
                    // refresh below never runs for it.
                    Utilities.CreateApiException(response);
                    formContent.Dispose();
                    APIclient.Dispose();
                    return response.StatusCode.ToString();
                }
                else if (response.StatusCode == HttpStatusCode.OK)
                {
                    // Only a 200 triggers RefreshPage on the shared hub client. Other statuses,
                    // such as 401 or 204, are returned without a refresh.
                    BelroZaService.hubClient.RefreshPage();
                }
                formContent.Dispose();
                APIclient.Dispose();
                return response.StatusCode.ToString();
            }
            catch (System.Exception exc)
            {
                Utilities.log("Message: " + Regex.Replace(exc.Message ?? "", @"\r\n?|\n", ""));
                Utilities.log("StackTrace: " + Regex.Replace(exc.StackTrace ?? "", @"\r\n?|\n", ""));
                Utilities.log("InnerException: " + Regex.Replace(exc.InnerException != null ? exc.InnerException.Message : "", @"\r\n?|\n", ""));
                return "SERVICE_EXCEPTION";
            }
        }
        // PayLoad Sections
        public async Task<string> GetComputer(string id_computer)
        {
            if (varglobal.ini.IniReadValue("IHS_REFRESH", "status", "").ToUpper() == "BL")
            {
                return "BLACKLISTED";
            }
            try
            {
                WebConsoleClientHandler c_handler = new WebConsoleClientHandler();
                var APIclient = new WebConsoleClient(c_handler.Create());
                // The prepared client and the caller's id go to Methods.GetComputer. On 401 the
                // ACCESS license is read fresh from the INI file for the re-login, and the retry
                // uses a new client.
                HttpResponseMessage response = await Methods.Methods.GetComputer(APIclient, id_computer);
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    APIclient.Dispose();
                    await Methods.Methods.LicenseLogin(varglobal.ini.IniReadValue("ACCESS", "license", ""), 2);
                    c_handler = new WebConsoleClientHandler();
                    APIclient = new WebConsoleClient(c_handler.Create());
                    response = await Methods.Methods.GetComputer(APIclient, id_computer);
                }
                APIclient.Dispose();
                // Only the status name reaches the caller, so any data the reply carries is not
                // returned from here.
                return response.StatusCode.ToString();
            }
            catch (System.Exception exc)
            {
                Utilities.log("Message: " + Regex.Replace(exc.Message ?? "", @"\r\n?|\n", ""));
                Utilities.log("StackTrace: " + Regex.Replace(exc.StackTrace ?? "", @"\r\n?|\n", ""));
                Utilities.log("InnerException: " + Regex.Replace(exc.InnerException != null ? exc.InnerException.Message : "", @"\r\n?|\n", ""));
                return "SERVICE_EXCEPTION";
            }
        }

        public async Task<string> PostComputer()
        {
            try
            {
                Utilities.log("ComputerRegister function called");
                // The blacklist check runs before RefreshIR_IV, so a blocked machine gets
                // BLACKLISTED without that refresh.
                if (varglobal.ini.IniReadValue("IHS_REFRESH", "status", "").ToUpper() == "BL")
                {
                    return "BLACKLISTED";
                }
                // REFRESH VAR IV_KEY AND IR_KEY TO REWRITE THEM NEW IN THE REGISTRATION PHASE
                IxlebexRemoteFunctions.RefreshIR_IV(false);

                WebConsoleClientHandler c_handler = new WebConsoleClientHandler();
                var APIclient = new WebConsoleClient(c_handler.Create());
                // Only the client is passed, so no computer data is supplied from here. The retry
                // after re-login calls the same method again on a new client.
                HttpResponseMessage response = await Methods.Methods.PostComputer(APIclient);
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    APIclient.Dispose();
                    await Methods.Methods.LicenseLogin(varglobal.ini.IniReadValue("ACCESS", "license", ""), 2);
                    c_handler = new WebConsoleClientHandler();
                    APIclient = new WebConsoleClient(c_handler.Create());
                    response = await Methods.Methods.PostComputer(APIclient);
                }
                APIclient.Dispose();
                return response.StatusCode.ToString();
            }
            catch (System.Exception exc)
            {
                Utilities.log("Message: " + Regex.Replace(exc.Message ?? "", @"\r\n?|\n", ""));
                Utilities.log("StackTrace: " + Regex.Replace(exc.StackTrace ?? "", @"\r\n?|\n", ""));
                Utilities.log("InnerException: " + Regex.Replace(exc.InnerException != null ? exc.InnerException.Message : "", @"\r\n?|\n", ""));
                return "SERVICE_EXCEPTION";
            }
        }

        public async Task<string> GetWorkgroup(string id_workgroup)
        {
            try
            {
                Utilities.log("WorkgroupGetInfo called");
                if (varglobal.ini.IniReadValue("IHS_REFRESH", "status", "").ToUpper() == "BL")
                {
                    return "BLACKLISTED";
                }
                WebConsoleClientHandler c_handler = new WebConsoleClientHandler();
                var APIclient = new WebConsoleClient(c_handler.Create());
                HttpResponseMessage response = await Methods.Methods.GetWorkgroup(APIclient, id_workgroup);
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // The log line records that a second attempt follows. The retry's status is
                    // returned even if it fails again.
                    Utilities.log("Wg Update failed to Unauthorized error. New attempt will be made");
                    APIclient.Dispose();
                    var licenseid = varglobal.ini.IniReadValue("ACCESS", "license", "");
                    await Methods.Methods.LicenseLogin(licenseid, 2);
                    c_handler = new WebConsoleClientHandler();
                    APIclient = new WebConsoleClient(c_handler.Create());
                    response = await Methods.Methods.GetWorkgroup(APIclient, id_workgroup);
                }
                APIclient.Dispose();
                return response.StatusCode.ToString();
            }
            catch (System.Exception exc)
            {
                Utilities.log("Message: " + Regex.Replace(exc.Message ?? "", @"\r\n?|\n", ""));
                Utilities.log("StackTrace: " + Regex.Replace(exc.StackTrace ?? "", @"\r\n?|\n", ""));
                Utilities.log("InnerException: " + Regex.Replace(exc.InnerException != null ? exc.InnerException.Message : "", @"\r\n?|\n", ""));
                return "SERVICE_EXCEPTION";
            }
        }

        public async Task<string> ChangeWorkGroupName(string id_workgroup, string new_name)
        {
            if (varglobal.ini.IniReadValue("IHS_REFRESH", "status", "").ToUpper() == "BL")
            {
                return "BLACKLISTED";
            }
            // The form is built before the try so that the catch can dispose it as well.
            var formContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("name", new_name)
            });
            try
            {
                WebConsoleClientHandler c_handler = new WebConsoleClientHandler();
                var APIclient = new WebConsoleClient(c_handler.Create());
                // The workgroup id is appended to the route: id 42 gives api/workgroups/name/42,
                // and an empty id ends the route at the slash.
                HttpResponseMessage response = await APIclient.PutAsync(APIclient.BaseAddress + $"api/workgroups/name/" + id_workgroup, formContent);

                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    Utilities.CreateApiException(response);
                }
                else if (response.StatusCode == HttpStatusCode.NoContent)
                {
                    // Only a 204 reply stores the new name locally, so any other status keeps the
                    // old wg_name. This method has no re-login retry on Unauthorized.
                    varglobal.ini.IniWriteValue("SETTINGS", "wg_name", new_name);
                }
                formContent.Dispose();
                APIclient.Dispose();
                return response.StatusCode.ToString();
            }
            catch (System.Exception exc)
            {
                Utilities.log("Message: " + Regex.Replace(exc.Message ?? "", @"\r\n?|\n", ""));
                Utilities.log("StackTrace: " + Regex.Replace(exc.StackTrace ?? "", @"\r\n?|\n", ""));
                Utilities.log("InnerException: " + Regex.Replace(exc.InnerException != null ? exc.InnerException.Message : "", @"\r\n?|\n", ""));
                formContent.Dispose();
                return "SERVICE_EXCEPTION";
            }
        }

        public async Task<string> PutComputerInWg(string wg_name, string first_registration)
        {
            // This log line is written before the blacklist check, so it also appears for blocked
            // calls.
            Utilities.log("WorkgroupSet function called for workgroup " + wg_name);
            try
            {
                if (varglobal.ini.IniReadValue("IHS_REFRESH", "status", "").ToUpper() == "BL")
                {
                    return "BLACKLISTED";
                }
                WebConsoleClientHandler c_handler = new WebConsoleClientHandler();
                var APIclient = new WebConsoleClient(c_handler.Create());
                // Both the workgroup name and first_registration are passed unchanged to the first
                // attempt and to the retry. No local settings are written here.
                HttpResponseMessage response = await Methods.Methods.PutComputerInWg(APIclient, wg_name, first_registration);
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    APIclient.Dispose();
                    var licenseid = varglobal.ini.IniReadValue("ACCESS", "license", "");
                    await Methods.Methods.LicenseLogin(licenseid, 2);
                    c_handler = new WebConsoleClientHandler();
                    APIclient = new WebConsoleClient(c_handler.Create());
                    response = await Methods.Methods.PutComputerInWg(APIclient, wg_name, first_registration);
                }
                APIclient.Dispose();
                return response.StatusCode.ToString();
            }
            catch (System.Exception exc)
            {
                Utilities.log("Message: " + Regex.Replace(exc.Message ?? "", @"\r\n?|\n", ""));
                Utilities.log("StackTrace: " + Regex.Replace(exc.StackTrace ?? "", @"\r\n?|\n", ""));
                Utilities.log("InnerException: " + Regex.Replace(exc.InnerException != null ? exc.InnerException.Message : "", @"\r\n?|\n", ""));
                return "SERVICE_EXCEPTION";
            }
        }

        public async Task<string> RemoveComputerFromWg(string name_new_workgroup, string id_computer)
        {
            if (varglobal.ini.IniReadValue("IHS_REFRESH", "status", "").ToUpper() == "BL")
            {
                return "BLACKLISTED";
            }
            try
            {
                var formContent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("name_new_workgroup", name_new_workgroup),
                    new KeyValuePair<string, string>("id_computer", id_computer)
                });
                WebConsoleClientHandler c_handler = new WebConsoleClientHandler();
                var client = new WebConsoleClient(c_handler.Create());
                // A PUT to api/computers/rmvwg carries the new workgroup name and the computer id
                // as form fields. No retry on Unauthorized follows.
                HttpResponseMessage response = await client.PutAsync(client.BaseAddress + $"api/computers/rmvwg", formContent);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // On 200 the reply body is read as a WorkgroupModel. Its Id, Name and status
                    // replace the stored workgroup settings, so PostBackup afterwards forwards the
                    // new id_workgroup and wg_name.
                    WorkgroupModel wg = await response.Content.ReadAsAsync<WorkgroupModel>();
                    varglobal.ini.IniWriteValue("SETTINGS", "id_workgroup", wg.Id);
                    varglobal.ini.IniWriteValue("SETTINGS", "wg_name", wg.Name);
                    varglobal.ini.IniWriteValue("SETTINGS", "wg_status", wg.status);
                }
                // This is a separate if rather than an else. 200 and 400 exclude each other, so at
                // most one of the two branches runs.
                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    Utilities.CreateApiException(response);
                }
                client.Dispose();
                return response.StatusCode.ToString();
            }
            catch (System.Exception exc)
            {
                Utilities.log("Message: " + Regex.Replace(exc.Message ?? "", @"\r\n?|\n", ""));
                Utilities.log("StackTrace: " + Regex.Replace(exc.StackTrace ?? "", @"\r\n?|\n", ""));
                Utilities.log("InnerException: " + Regex.Replace(exc.InnerException != null ? exc.InnerException.Message : "", @"\r\n?|\n", ""));
                return "SERVICE_EXCEPTION";
            }
        }

        public async Task<string> IB_Refresh(string ibdata)
        {
            try
            {
                Utilities.log("IB_REFRESH called by Ixlebex Backup");
                if (varglobal.ini.IniReadValue("IHS_REFRESH", "status", "").ToUpper() == "BL")
                {
                    return "BLACKLISTED";
                }
                WebConsoleClientHandler c_handler = new WebConsoleClientHandler();
                var APIclient = new WebConsoleClient(c_handler.Create());
                // Methods.IB_Refresh returns a string rather than a response. The retry is
                // triggered only when that string is exactly Unauthorized, and the final string
                // goes back to the caller unchanged.
                string output = await Methods.Methods.IB_Refresh(APIclient, ibdata, 1);
                if (output == "Unauthorized")
                {
                    APIclient.Dispose();
                    var licenseid = varglobal.ini.IniReadValue("ACCESS", "license", "");
                    await Methods.Methods.LicenseLogin(licenseid, 2);
                    c_handler = new WebConsoleClientHandler();
                    APIclient = new WebConsoleClient(c_handler.Create());
                    output = await Methods.Methods.IB_Refresh(APIclient, ibdata, 2);
                }
                APIclient.Dispose();
                return output;
            }
            catch (System.Exception exc)
            {
                Utilities.log("Message: " + Regex.Replace(exc.Message ?? "", @"\r\n?|\n", ""));
                Utilities.log("StackTrace: " + Regex.Replace(exc.StackTrace ?? "", @"\r\n?|\n", ""));
                Utilities.log("InnerException: " + Regex.Replace(exc.InnerException != null ? exc.InnerException.Message : "", @"\r\n?|\n", ""));
                return "SERVICE_EXCEPTION";
            }
        }

        public async Task<string> PutJob(string job_localguid, string scheduling)
        {
            try
            {
                Utilities.log("SchedulationSet called for job n. " + job_localguid);
                if (varglobal.ini.IniReadValue("IHS_REFRESH", "status", "").ToUpper() == "BL")
                {
                    return "BLACKLISTED";
                }
                // Registered is compared with YES regardless of case. A missing key or any other
                // value returns PC_NOT_REGISTERED before id_computer is even read.
                if (varglobal.ini.IniReadValue("ACCESS", "Registered", "").ToUpper() != "YES")
                {
                    return "PC_NOT_REGISTERED";
                }
                string computer_id = varglobal.ini.IniReadValue("SETTINGS", "id_computer", "");
                // Only an exactly empty id is rejected here; any non-empty value, whitespace
                // included, is passed on.
                if (computer_id == "")
                {
                    Utilities.log("JobSchedulingUpdate: Failed due to ID_COMPUTER_MISSING");
                    return "ID_COMPUTER_MISSING";
                }
                // A null schedule is sent as an empty string, while job_localguid is forwarded
                // without a null check.
                if (scheduling == null)
                {
                    scheduling = "";
                }
                WebConsoleClientHandler c_handler = new WebConsoleClientHandler();
                var APIclient = new WebConsoleClient(c_handler.Create());
                HttpResponseMessage response = await Methods.Methods.PutJob(APIclient, job_localguid, scheduling, computer_id);
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    APIclient.Dispose();
                    var licenseid = varglobal.ini.IniReadValue("ACCESS", "license", "");
                    await Methods.Methods.LicenseLogin(licenseid, 2);
                    c_handler = new WebConsoleClientHandler();
                    APIclient = new WebConsoleClient(c_handler.Create());
                    response = await Methods.Methods.PutJob(APIclient, job_localguid, scheduling, computer_id);
                }
                APIclient.Dispose();
                return response.StatusCode.ToString();
            }
            catch (System.Exception exc)
            {
                Utilities.log("Message: " + Regex.Replace(exc.Message ?? "", @"\r\n?|\n", ""));
                Utilities.log("StackTrace: " + Regex.Replace(exc.StackTrace ?? "", @"\r\n?|\n", ""));
                Utilities.log("InnerException: " + Regex.Replace(exc.InnerException != null ? exc.InnerException.Message : "", @"\r\n?|\n", ""));
                return "SERVICE_EXCEPTION";
            }
        }

        /// <summary>
        /// Sends the keepalive in two phases, PeriodicTask and then SysInfoTask, each with one
        /// re-login retry. Nothing is returned, so failures show only in the log.
        /// </summary>
        public async Task PTask()
        {
            try
            {
                Utilities.log("IxlebexConsoleAgent KeepAlive called manually.");

                varglobal.id_computer = varglobal.ini.IniReadValue("SETTINGS", "id_computer", "");
                // With no stored id_computer the method does nothing beyond the first log line,
                // not even the key refresh.
                if (varglobal.id_computer != null && varglobal.id_computer != "")
                {
                    // REFRESH VAR IV_KEY AND IR_KEY TO REWRITE THEM IN THE PERIODIC TASK
                    IxlebexRemoteFunctions.RefreshIR_IV(false);
                    WebConsoleClientHandler c_handler = new WebConsoleClientHandler();
                    var APIclient = new WebConsoleClient(c_handler.Create());
                    HttpResponseMessage response = await Methods.Methods.PeriodicTask(APIclient, 1);
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        APIclient.Dispose();
                        var licenseid = varglobal.ini.IniReadValue("ACCESS", "license", "");
                        await Methods.Methods.LicenseLogin(licenseid, 2);
                        c_handler = new WebConsoleClientHandler();
                        APIclient = new WebConsoleClient(c_handler.Create());
                        // The retry's response is not assigned, so its outcome is not checked. The
                        // flow moves on to the sysinfo phase either way.
                        await Methods.Methods.PeriodicTask(APIclient, 2);
                    }
                    APIclient.Dispose();
                    Utilities.log("IxlebexConsoleAgent SysKeepAlive called manually.");
                    c_handler = new WebConsoleClientHandler();
                    // The first-phase client was disposed above, so the second phase needs its own
                    // handler and client.
                    APIclient = new WebConsoleClient(c_handler.Create());
                    response = await Methods.Methods.SysInfoTask(APIclient, 1);
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        APIclient.Dispose();
                        var licenseid = varglobal.ini.IniReadValue("ACCESS", "license", "");
                        await Methods.Methods.LicenseLogin(licenseid, 2);
                        c_handler = new WebConsoleClientHandler();
                        APIclient = new WebConsoleClient(c_handler.Create());
                        await Methods.Methods.SysInfoTask(APIclient, 2);
                    }
                    APIclient.Dispose();
                }
            }
            catch (System.Exception exc)
            {
                // Both phases share this one catch, so an exception in the first phase also skips
                // the sysinfo phase.
                Utilities.log("Message: " + Regex.Replace(exc.Message ?? "", @"\r\n?|\n", ""));
                Utilities.log("StackTrace: " + Regex.Replace(exc.StackTrace ?? "", @"\r\n?|\n", ""));
                Utilities.log("InnerException: " + Regex.Replace(exc.InnerException != null ? exc.InnerException.Message : "", @"\r\n?|\n", ""));
            }
        }

        // NEW IMPLEMENTATION FOR RTM
        public async Task<string> RTMessage(string message)
        {
            try
            {
                // The hub client is created here when absent and kept in the shared static field.
                // RTM and PostRemote then use that same instance.
                if(BelroZaService.hubClient == null)
                {
                    BelroZaService.hubClient = new SignalRClientConsole.HubClients.MyHubClient();
                }                
                // The reply text from SendRTMessage is returned unchanged. Any exception yields
                // ERR instead of SERVICE_EXCEPTION.
                return await BelroZaService.hubClient.SendRTMessage(message);
            }
            catch (System.Exception exc)
            {
                Utilities.log("Message: " + Regex.Replace(exc.Message ?? "", @"\r\n?|\n", ""));
                Utilities.log("StackTrace: " + Regex.Replace(exc.StackTrace ?? "", @"\r\n?|\n", ""));
                Utilities.log("InnerException: " + Regex.Replace(exc.InnerException != null ? exc.InnerException.Message : "", @"\r\n?|\n", ""));
                return "ERR";
            }
        }
        /// <summary>
        /// Never creates the hub client itself. It blocks the calling thread until another caller,
        /// such as RTMessage, has assigned hubClient, then sends through SendRTM and returns
        /// nothing; exceptions are only logged.
        /// </summary>
        public void RTM(string message)
        {
            try
            {
                while (BelroZaService.hubClient == null)
                {                    
                }
                BelroZaService.hubClient.SendRTM(message);
            }
            catch (System.Exception exc)
            {
                Utilities.log("Message: " + Regex.Replace(exc.Message ?? "", @"\r\n?|\n", ""));
                Utilities.log("StackTrace: " + Regex.Replace(exc.StackTrace ?? "", @"\r\n?|\n", ""));
                Utilities.log("InnerException: " + Regex.Replace(exc.InnerException != null ? exc.InnerException.Message : "", @"\r\n?|\n", ""));
            }
        }
    }
}
