// Stand-in for the web console's ConsoleHub: the SignalR 2 long-polling transport as the .NET
// client uses it (negotiate, connect, start, poll, send, abort), answering each hub invocation
// from its arguments.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace WebConsoleStandIn
{
    public class ConsoleHub
    {
        /// <summary>Hub invocations received, as "Method(arg, ...)".</summary>
        public readonly List<string> Calls = new List<string>();
        /// <summary>Connection tokens connected and not aborted.</summary>
        public readonly Dictionary<string, ManualResetEventSlim> Connections = new Dictionary<string, ManualResetEventSlim>();
        public int ConnectCount;

        internal void Handle(HttpListenerContext ctx, string action, NameValueCollection form, Action<string> log)
        {
            string token = ctx.Request.QueryString["connectionToken"] ?? "";
            switch (action)
            {
                case "negotiate":
                    string id = Guid.NewGuid().ToString();
                    WebConsole.Reply(ctx, 200, new JObject
                    {
                        ["Url"] = "/signalr", ["ConnectionToken"] = id, ["ConnectionId"] = id, ["KeepAliveTimeout"] = null,
                        ["DisconnectTimeout"] = 30.0, ["ConnectionTimeout"] = 110.0, ["TryWebSockets"] = false,
                        ["ProtocolVersion"] = ctx.Request.QueryString["clientProtocol"], ["TransportConnectTimeout"] = 5.0, ["LongPollDelay"] = 0.0
                    });
                    return;
                case "connect":
                case "reconnect":
                    lock (Connections)
                    {
                        Connections[token] = new ManualResetEventSlim();
                        ConnectCount++;
                    }
                    log("hub connection " + token);
                    WebConsole.Reply(ctx, 200, new JObject { ["C"] = "s-0,0", ["S"] = 1, ["M"] = new JArray() });
                    return;
                case "start":
                    WebConsole.Reply(ctx, 200, new JObject { ["Response"] = "started" });
                    return;
                case "poll":
                    // Nothing is pushed to the agent: a poll is held a while, or until the
                    // connection is aborted, and answered empty.
                    ManualResetEventSlim aborted;
                    lock (Connections) Connections.TryGetValue(token, out aborted);
                    if (aborted != null)
                        aborted.Wait(TimeSpan.FromSeconds(5));
                    WebConsole.Reply(ctx, 200, new JObject { ["C"] = "s-0,0", ["M"] = new JArray() });
                    return;
                case "send":
                    WebConsole.Reply(ctx, 200, Invoke(JObject.Parse(form["data"]), log));
                    return;
                case "abort":
                    lock (Connections)
                    {
                        if (Connections.TryGetValue(token, out aborted))
                            aborted.Set();
                        Connections.Remove(token);
                    }
                    WebConsole.Reply(ctx, 200, null);
                    return;
                default:
                    WebConsole.Reply(ctx, 404, null);
                    return;
            }
        }

        private JObject Invoke(JObject call, Action<string> log)
        {
            string method = (string)call["M"];
            var args = (JArray)call["A"];
            string line = method + "(" + string.Join(", ", args) + ")";
            lock (Calls) Calls.Add(line);
            log("hub " + call["H"] + "." + line);
            var result = new JObject { ["I"] = call["I"] };
            switch (method)
            {
                case "SendRTMessage":
                    result["R"] = "ConsoleHub received: " + (string)args[0];
                    break;
                case "SendRTM":
                case "RefreshPage":
                    break;
                default:
                    result["E"] = "'" + method + "' method could not be resolved.";
                    break;
            }
            return result;
        }
    }
}
