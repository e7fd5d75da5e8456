// Stand-in for the web console and its SignalR hub, a server that commands other machines and
// cannot be had here. Usage: WebConsoleStandIn.exe [prefix], default http://127.0.0.1:8085/.
// Point the agent at it with CONNECTION_SETTINGS webconsole_uri in IxlebexCA.ini.
using System;
using System.Threading;

namespace WebConsoleStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var console = new WebConsole(args.Length > 0 ? args[0] : "http://127.0.0.1:8085/");
            console.Log = line => Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + line);
            console.Start();
            Console.WriteLine("Web console stand-in listening on " + console.Prefix);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
