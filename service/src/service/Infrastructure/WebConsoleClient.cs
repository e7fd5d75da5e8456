/*
 * Provides an HttpClient preset for the web console. Each instance sends an Accept header of
 * application/json, a Bearer token and Accept-Language it, uses ConsoleUri as its base address,
 * and times out after request_timeout seconds. The token is varglobal.access_token, or the ACCESS
 * Token ini entry when that is empty, decrypted with a key built from a fixed prefix and the
 * machine GUID without dashes. The two constructors differ only in the handler passed to the base
 * class.
 */
using System;
using System.Net.Http;
using service.Utility;
using System.Net.Http.Headers;
namespace service.Infrastructure {
    public class WebConsoleClient : HttpClient {
     
     private const string webconsole_uri = "https://webconsole.example/";
     private const int request_timeout = 60;

     /// <summary>
     /// The console's address: CONNECTION_SETTINGS webconsole_uri when set, else the compiled-in one.
     /// </summary>
     public static Uri ConsoleUri {
         // The value is read on each access, so an ini change applies to clients built later. new
         // Uri throws UriFormatException when the value is not a valid absolute URI.
         get { return new Uri(varglobal.ini.IniReadValue("CONNECTION_SETTINGS", "webconsole_uri", webconsole_uri)); }
     }
        
     public WebConsoleClient() {
  // ServicePointManager settings are process-wide, so constructing a client changes them for every
  // later connection in the process.
  System.Net.ServicePointManager.Expect100Continue = true;
  System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
      
         DefaultRequestHeaders.Accept.Clear();
         DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
         DefaultRequestHeaders.Add("Authorization", "Bearer " + (EncryptHashClass.AES128_Decrypt(varglobal.access_token != "" ?
                    varglobal.access_token : varglobal.ini.IniReadValue("ACCESS", "Token", ""),
                    "CRYPTING_KEY_PLACEHOLDER" + Utilities.GetMachineGuid().Replace("-", ""))));
         DefaultRequestHeaders.Add("Accept-Language", "it");
     
         BaseAddress = ConsoleUri;
         Timeout = TimeSpan.FromSeconds(request_timeout);
     }

     public WebConsoleClient(HttpMessageHandler _client_handler) : base(_client_handler) {
  System.Net.ServicePointManager.Expect100Continue = true;
  System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

         DefaultRequestHeaders.Accept.Clear();
         DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
         DefaultRequestHeaders.Add("Authorization", "Bearer " + (EncryptHashClass.AES128_Decrypt(varglobal.access_token != "" ?
                    varglobal.access_token : varglobal.ini.IniReadValue("ACCESS", "Token", ""),
                    "CRYPTING_KEY_PLACEHOLDER" + Utilities.GetMachineGuid().Replace("-", ""))));
         DefaultRequestHeaders.Add("Accept-Language", "it");

         BaseAddress = ConsoleUri;
         Timeout = TimeSpan.FromSeconds(request_timeout);
     }
    }
}
