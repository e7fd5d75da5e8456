/*
 * Builds an HttpClientHandler from the CONNECTION_SETTINGS ini entries. It sets a proxy only when
 * both proxy_address and proxy_port are non-empty, and selects client certificates automatically
 * in both cases.
 */
using System;
using System.Net;
using System.Net.Http;
using service.Utility;

namespace service.Infrastructure
{
    public class WebConsoleClientHandler
    {
        public HttpClientHandler Create()
        {
            string proxy_address = varglobal.ini.IniReadValue("CONNECTION_SETTINGS","proxy_address" , "");
            string proxy_port =  varglobal.ini.IniReadValue("CONNECTION_SETTINGS", "proxy_port", "");
            
            // Address and port are joined with a colon, so host and 8080 give host:8080.
            string uri = proxy_address + ":" + proxy_port;
            string use_proxy = varglobal.ini.IniReadValue("CONNECTION_SETTINGS", "use_proxy", "");
            
            if (uri != ":" && proxy_address != "" && proxy_port != "")
            {
                HttpClientHandler httpClientHandler;
                // use_proxy goes through Boolean.Parse, which throws FormatException for any text
                // other than true or false. An empty value leaves the proxy set but unused, and
                // passing false for BypassOnLocal sends local addresses through the proxy as well.
                httpClientHandler = new HttpClientHandler()
                {
                    ClientCertificateOptions = ClientCertificateOption.Automatic,
                    Proxy = new WebProxy(uri, false),
                    UseProxy = use_proxy != "" ? Boolean.Parse(use_proxy) : false
                };
                return httpClientHandler;
            }
            else {
                HttpClientHandler httpClientHandler;
                httpClientHandler = new HttpClientHandler()
                {
                    ClientCertificateOptions = ClientCertificateOption.Automatic,
                    Proxy = null,
                    UseProxy = false
                };
                return httpClientHandler;
            }
        }
    }
}
