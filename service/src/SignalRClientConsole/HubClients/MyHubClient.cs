using System;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;
using service.Infrastructure;
using service.Utility;

namespace SignalRClientConsole.HubClients
{
    /// <summary>
    /// The agent's connection to the web console's ConsoleHub, on the console's address (the
    /// same setting the console calls use), over long polling.
    /// </summary>
    public class MyHubClient
    {
        private readonly HubConnection hubConnection;
        private readonly IHubProxy hubProxy;

        public ConnectionState State
        {
            get { return hubConnection.State; }
        }

        /// <summary>
        /// Connects at once; a failed connection leaves the client Disconnected, and the
        /// service's watchdog starts it again.
        /// </summary>
        public MyHubClient()
        {
            hubConnection = new HubConnection(WebConsoleClient.ConsoleUri.ToString());
            hubProxy = hubConnection.CreateHubProxy("ConsoleHub");
            StartHub();
        }

        public void StartHub()
        {
            try
            {
                hubConnection.Start(new LongPollingTransport()).Wait();
                Utilities.log("ConsoleHub connected.");
            }
            catch (Exception ex)
            {
                Utilities.log("ConsoleHub connection failed: " + (ex.InnerException ?? ex).Message);
            }
        }

        public void CloseHub()
        {
            hubConnection.Stop();
        }

        /// <summary>
        /// Asks the console to refresh the page that shows this PC.
        /// </summary>
        public void RefreshPage()
        {
            hubProxy.Invoke("RefreshPage", varglobal.ini.IniReadValue("SETTINGS", "id_computer", "")).Wait();
        }

        /// <summary>
        /// Sends a real-time message and returns the hub's answer.
        /// </summary>
        public Task<string> SendRTMessage(string message)
        {
            return hubProxy.Invoke<string>("SendRTMessage", message);
        }

        public void SendRTM(string message)
        {
            hubProxy.Invoke("SendRTM", message).Wait();
        }
    }
}
