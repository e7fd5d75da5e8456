// Stand-in for the web console: one HttpListener on 127.0.0.1 that answers every api/ path the
// agent calls from what it was sent, and hands signalr/ requests to ConsoleHub. Its licence
// login always refuses. A request without a bearer token gets 401; any token is served.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebConsoleStandIn
{
    public class WebConsole
    {
        public readonly string Prefix;
        public Action<string> Log = line => { };
        public string CurrentAgentVersion = "1.0.0.0";

        // What the console holds, for the tries and the tests to look at.
        public readonly List<string> Requests = new List<string>();
        public readonly Dictionary<string, JObject> Computers = new Dictionary<string, JObject>();
        public readonly Dictionary<string, JObject> Workgroups = new Dictionary<string, JObject>();
        public readonly Dictionary<string, JObject> Jobs = new Dictionary<string, JObject>();
        public readonly Dictionary<string, NameValueCollection> SysInfo = new Dictionary<string, NameValueCollection>();
        public readonly Dictionary<string, string> ComputerTokens = new Dictionary<string, string>();
        public string LastBackupCall;
        public readonly ConsoleHub Hub = new ConsoleHub();

        private readonly HttpListener listener = new HttpListener();
        private int nextId = 1;

        public WebConsole(string prefix)
        {
            Prefix = prefix;
            listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    var _ = Task.Run(() => Handle(ctx));
                }
            });
        }

        public void Stop()
        {
            listener.Stop();
            listener.Close();
        }

        private void Handle(HttpListenerContext ctx)
        {
            try
            {
                string method = ctx.Request.HttpMethod;
                string path = ctx.Request.Url.AbsolutePath.Trim('/');
                lock (Requests) Requests.Add(method + " " + path);
                Log(method + " " + ctx.Request.Url.PathAndQuery);
                string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                NameValueCollection form = HttpUtility.ParseQueryString(body);
                if (path.StartsWith("signalr/"))
                {
                    Hub.Handle(ctx, path.Substring("signalr/".Length), form, Log);
                    return;
                }
                if (path == "token")
                {
                    Reply(ctx, 400, new JObject { ["error"] = "invalid_grant", ["error_description"] = "The license " + form["username"] + " was refused." });
                    return;
                }
                string auth = ctx.Request.Headers["Authorization"] ?? "";
                string token = auth.StartsWith("Bearer ") ? auth.Substring(7).Trim() : "";
                if (token == "")
                {
                    Reply(ctx, 401, new JObject { ["Message"] = "Authorization has been denied for this request." });
                    return;
                }
                int status;
                JToken answer;
                lock (Computers)
                {
                    answer = Route(method, path.Split('/'), form, token, out status);
                }
                Reply(ctx, status, answer);
            }
            catch (Exception ex)
            {
                Log("error: " + ex);
                Reply(ctx, 500, new JObject { ["Message"] = ex.Message });
            }
        }

        private JToken Route(string method, string[] p, NameValueCollection form, string token, out int status)
        {
            string route = method + " " + string.Join("/", p.Take(Math.Min(p.Length, 3)));
            string last = p[p.Length - 1];
            status = 200;
            switch (route)
            {
                case "POST api/accounts/users":
                    status = 201;
                    return new JObject
                    {
                        ["id"] = (nextId++).ToString(), ["username"] = form["username"], ["firstname"] = form["firstname"],
                        ["lastname"] = form["lastname"], ["company"] = form["company"], ["email"] = form["email"],
                        ["role"] = form["role"], ["status"] = form["status"]
                    };

                case "POST api/computers":
                    return RegisterComputer(form, token, out status);

                case "POST api/computers/sysinfo":
                    if (!Computers.ContainsKey(last)) return NotFound(out status);
                    SysInfo[last] = form;
                    return new JObject();

                case "PUT api/computers/workgroup":
                    return PutInWorkgroup(form["wg_name"], form["first_registration"] == "1" ? null : form["id_computer"], out status);

                case "PUT api/computers/rmvwg":
                    if (!Computers.ContainsKey(form["id_computer"] ?? "")) return NotFound(out status);
                    // Moving a PC answers OK, whether or not its new workgroup had to be created.
                    JToken moved = PutInWorkgroup(form["name_new_workgroup"], form["id_computer"], out status);
                    if (status == 201) status = 200;
                    return moved;

                case "PUT api/workgroups/name":
                    if (!Workgroups.ContainsKey(last)) return NotFound(out status);
                    if (string.IsNullOrEmpty(form["name"])) return Invalid("name", out status);
                    Workgroups[last]["Name"] = form["name"];
                    foreach (var c in Computers.Values.Where(c => (string)c["id_workgroup"] == last))
                        c["name_workgroup"] = form["name"];
                    status = 204;
                    return null;

                case "PUT api/ixlebex/remote":
                    if (!Computers.ContainsKey(form["id_computer"] ?? "")) return NotFound(out status);
                    Copy(form, Computers[form["id_computer"]], "code_remote", "dt_lastkeepalive_remote", "path_remote", "version_remote",
                        "gateway_address_remote", "username_client_remote", "installed_remote", "viewonly_remote", "connected_remote", "service_remote");
                    return Answer(Computers[form["id_computer"]]);

                case "POST api/ixlebex/backup":
                    if (string.IsNullOrEmpty(form["ixlebex_call"])) return Invalid("ixlebex_call", out status);
                    LastBackupCall = form["ixlebex_call"];
                    var owned = Computers.Values.FirstOrDefault(c => ComputerTokens[(string)c["id"]] == token);
                    if (owned == null) return NotFound(out status);
                    return new JObject { ["guid_computer"] = owned["machine_guid"], ["wg_name"] = owned["name_workgroup"], ["wg_id"] = owned["id_workgroup"] };

                case "PUT api/ixlebex/backup":
                    if (!Computers.ContainsKey(form["id_computer"] ?? "")) return NotFound(out status);
                    Computers[form["id_computer"]]["ibdata"] = form["ibdata"];
                    return new JObject
                    {
                        ["command_backup"] = Computers[form["id_computer"]]["command_backup"].ToString(),
                        ["jobs_list"] = new JArray(Jobs.Values.Where(j => (string)j["id_computer"] == form["id_computer"])
                            .Select(j => new JObject { ["local_guid"] = j["local_guid"], ["command"] = j["command"], ["scheduling"] = j["scheduling"] }))
                    };
            }
            // Routes that end with an id.
            string head = method + " " + string.Join("/", p.Take(p.Length - 1));
            switch (head)
            {
                case "GET api/computers":
                    if (!Computers.ContainsKey(last)) return NotFound(out status);
                    return Answer(Computers[last]);

                case "PUT api/computers/keepalive":
                    if (!Computers.ContainsKey(last)) return NotFound(out status);
                    Copy(form, Computers[last], "mac_address", "agent_version", "code_remote", "dt_lastkeepalive_remote", "installed_remote", "connected_remote");
                    Computers[last]["dt_lastkeepalive_ihs"] = DateTime.Now.ToString("yyyyMMddHHmmss");
                    return Answer(Computers[last]);

                case "GET api/workgroups":
                    if (!Workgroups.ContainsKey(last)) return NotFound(out status);
                    return WorkgroupAnswer(Workgroups[last]);

                case "PUT api/jobs":
                    if (!Computers.ContainsKey(form["id_computer"] ?? "")) return NotFound(out status);
                    Jobs[last] = new JObject { ["local_guid"] = last, ["command"] = 0, ["scheduling"] = form["scheduling"], ["id_computer"] = form["id_computer"] };
                    status = 204;
                    return null;
            }
            return NotFound(out status);
        }

        /// <summary>
        /// A PC already known by its machine_guid is updated (OK), a new one is added (Created).
        /// </summary>
        private JToken RegisterComputer(NameValueCollection form, string token, out int status)
        {
            if (string.IsNullOrEmpty(form["machine_guid"])) return Invalid("machine_guid", out status);
            if (string.IsNullOrEmpty(form["name"])) return Invalid("name", out status);
            JObject computer = Computers.Values.FirstOrDefault(c => (string)c["machine_guid"] == form["machine_guid"]);
            status = 200;
            if (computer == null)
            {
                string id = (nextId++).ToString();
                computer = new JObject
                {
                    ["id"] = id, ["computer_code"] = "PC" + id.PadLeft(5, '0'), ["status"] = "1", ["command_backup"] = 0,
                    ["command_remote"] = 0, ["service_backup"] = 0, ["service_remote"] = 0, ["dt_firstcreation"] = DateTime.Now.ToString("yyyyMMddHHmmss")
                };
                Computers[id] = computer;
                status = 201;
            }
            ComputerTokens[(string)computer["id"]] = token;
            Copy(form, computer, "name", "machine_guid", "mac_address", "note", "windowsversion", "agent_version");
            string wg = form["id_workgroup"] ?? "";
            computer["id_workgroup"] = Workgroups.ContainsKey(wg) ? wg : "";
            computer["name_workgroup"] = Workgroups.ContainsKey(wg) ? Workgroups[wg]["Name"] : "";
            return Answer(computer);
        }

        /// <summary>
        /// Finds the workgroup by name or creates it (Created); an inactive one is refused
        /// (NotFound). A given computer is moved into it.
        /// </summary>
        private JToken PutInWorkgroup(string name, string id_computer, out int status)
        {
            if (string.IsNullOrEmpty(name)) return Invalid("wg_name", out status);
            JObject wg = Workgroups.Values.FirstOrDefault(w => string.Equals((string)w["Name"], name, StringComparison.OrdinalIgnoreCase));
            status = 200;
            if (wg == null)
            {
                string id = (nextId++).ToString();
                wg = new JObject { ["Id"] = id, ["Name"] = name, ["status"] = "active", ["dt_ins"] = DateTime.Now.ToString("yyyyMMddHHmmss") };
                Workgroups[id] = wg;
                status = 201;
            }
            else if ((string)wg["status"] == "inactive")
            {
                return NotFound(out status);
            }
            if (id_computer != null && Computers.ContainsKey(id_computer))
            {
                Computers[id_computer]["id_workgroup"] = wg["Id"];
                Computers[id_computer]["name_workgroup"] = wg["Name"];
            }
            return WorkgroupAnswer(wg);
        }

        private JObject Answer(JObject computer)
        {
            var answer = (JObject)computer.DeepClone();
            answer["agent_current_version"] = CurrentAgentVersion;
            return answer;
        }

        private JObject WorkgroupAnswer(JObject wg)
        {
            var answer = (JObject)wg.DeepClone();
            answer["computer_number"] = Computers.Values.Count(c => (string)c["id_workgroup"] == (string)wg["Id"]);
            return answer;
        }

        private static void Copy(NameValueCollection form, JObject target, params string[] keys)
        {
            foreach (string key in keys.Where(k => form[k] != null))
                target[key] = form[key];
        }

        private static JToken NotFound(out int status)
        {
            status = 404;
            return new JObject { ["Message"] = "No such resource." };
        }

        private static JToken Invalid(string field, out int status)
        {
            status = 400;
            return new JObject
            {
                ["Message"] = "The request is invalid.",
                ["ModelState"] = new JObject { ["model." + field] = new JArray("The " + field + " field is required.") }
            };
        }

        internal static void Reply(HttpListenerContext ctx, int status, JToken body)
        {
            try
            {
                ctx.Response.StatusCode = status;
                if (body != null)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
                    ctx.Response.ContentType = "application/json; charset=utf-8";
                    ctx.Response.ContentLength64 = bytes.Length;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                ctx.Response.Close();
            }
            catch (Exception)
            {
                // The client went away.
            }
        }
    }
}
