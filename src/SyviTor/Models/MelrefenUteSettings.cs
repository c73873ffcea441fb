/*
 * Holds the settings written to an IIS application and read back from it: server URL and TCP
 * address, password length, zoom flags and timeouts. The full constructor stores numbers and flags
 * as strings, flags as "1" or "0", and copies one timeout into both timeout properties.
 */
namespace SyviTor.Models
{
    public class MelrefenUteSettings
    {
        public string MelrefenServerUrl { get; set; }
        public string MelrefenTCPServer { get; set; }
        public string PassordLengde { get; set; }
        public string MobilZoom { get; set; }
        public string WebZoom { get; set; }
        public int Timeout { get; set; }
        public int SessionTimeout { get; set; }

        public MelrefenUteSettings(string _melrefenServer, string _Tcpserver, int _passordlen, bool _mobilZoom = false, bool _webZoom = false, int _timeout = 10)
        {
            this.MelrefenServerUrl = _melrefenServer;
            this.MelrefenTCPServer = _Tcpserver;
            this.PassordLengde = _passordlen.ToString();
            this.MobilZoom = _mobilZoom ? "1" : "0";
            this.WebZoom = _webZoom ? "1" : "0";
            this.Timeout = _timeout;
            this.SessionTimeout = _timeout;
        }
        public MelrefenUteSettings()
        {

        }
    }
}
