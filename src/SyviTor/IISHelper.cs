/*
 * Wraps one IIS ServerManager to list sites, application pools and bound ports, to add web
 * applications, and to read and write the forms timeout, session timeout and selected appSettings
 * keys in an application's web.config. Every method works through the shared srvManager field, so
 * the object must be built first and disposed last. Changes are written only when a method calls
 * CommitChanges. GetApplications builds on GetWebsitePath, and DeleteAll is a plain
 * folder-clearing helper that does not touch IIS.
 */
namespace SyviTor
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using SyviTor.Models;
    using Microsoft.Web.Administration;
    using System.Security.Principal;
    using System.Security.AccessControl;

    /// <summary>
    /// Diverse IIS metoder
    /// </summary>
    public class IISHelper : IDisposable
    {
        /// <summary>
        /// Single ServerManager shared by every method; edits made through it reach disk only when
        /// CommitChanges runs.
        /// </summary>
        private ServerManager srvManager;

        /// <summary>
        /// Init Constructor
        /// </summary>
        public IISHelper()
        {
            this.srvManager = new ServerManager();
        }

        /// <summary>
        /// Henter liste over alle nettsteder i IIS
        /// </summary>
        /// <returns>Streng array</returns>
        public string[] GetWebsites()
        {
            // Site names come back in the order IIS lists them.
            return srvManager.Sites.Select(l => l.Name).ToArray();
        }

        /// <summary>
        /// Henter opp alle application pools i IIS
        /// </summary>
        /// <returns>Streng array</returns>
        public string[] GetApplicationPools()
        {
            // Pool names only; the pools' state and settings are not read.
            return srvManager.ApplicationPools.Select(l => l.Name).ToArray();
        }

        /// <summary>
        /// Henter opp alle porter som er i bruk i IIS
        /// </summary>
        /// <returns>Int array</returns>
        public int[] GetUsedHttpPorts()
        {
            // Duplicates are kept: two sites both bound to port 80 put 80 in the list twice.
            var portList = new List<int>();
            try
            {
                // Find used ports 
                foreach (var site in srvManager.Sites)
                {
                    // Only bindings with an IP, port and host part are counted, so bindings
                    // without an endpoint are skipped.
                    foreach (var bindings in site.Bindings)
                    {
                        // look for ip/port/host bindings 
                        if (bindings.IsIPPortHostBinding)
                        {
                            // add to port list 
                            portList.Add(bindings.EndPoint.Port);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only the message is carried over into the new exception.
                throw new Exception(e.Message);
            }

            // return 
            return portList.ToArray();
        }

        /// <summary>
        /// Henter opp sti til nettside
        /// </summary>
        /// <param name="_website">IIS nettsite</param>
        /// <returns>Streng</returns>
        public string GetWebsitePath(string _website)
        {
            // Reads the physical path of the root virtual directory of the site's root application
            // and expands environment variables, so %SystemDrive%\inetpub\wwwroot becomes
            // C:\inetpub\wwwroot on a system drive C:. An unknown site name fails on the Sites
            // lookup.
            return Environment.ExpandEnvironmentVariables(srvManager.Sites[_website].Applications["/"].VirtualDirectories["/"].PhysicalPath);
        }
        public string GetWebApplicationPath(string _website, string _webappname)
        {
            // IIS application paths start with a slash, so "MinWebApp" is looked up as
            // "/MinWebApp".
            string webappname = "/" + _webappname;

            return Environment.ExpandEnvironmentVariables(srvManager.Sites[_website].Applications[webappname].VirtualDirectories["/"].PhysicalPath);
    }


        /// <summary>
        /// Oppretter og konfigurerer noedvendige web prosesser til MelrefenUte
        /// </summary>
        /// <param name="_website">IIS website</param>
        /// <param name="_appname">Applikasjon navn</param>
        /// <param name="_path">Path</param>
        /// <param name="_applicationpool">Web application pool</param>
        /// <returns>Boolean</returns>
        public bool AddApplication(string _website, string _appname, string _path, string _applicationpool)
        {
            // Any failure, such as an unknown site or an application path already in use, is
            // turned into a false result instead of an exception.
            bool ok = false;

            try
            {
                // Application
                var _app = srvManager.Sites[_website].Applications.Add("/" + _appname, _path);
                // The pool name is assigned as given; whether that pool exists is not checked
                // here.
                _app.ApplicationPoolName = _applicationpool;

                // Writes the new application and its pool setting to the IIS configuration in one
                // step.
                srvManager.CommitChanges();

                ok = true;
            }
            catch
            {
                ok = false;
            }

            return ok;
        }

        /// <summary>
        /// Setter settings i AppSettings (WEB.CONFIG)
        /// </summary>
        /// <param name="_website">IIS navn</param>
        /// <param name="_appname">Applikasjon navn</param>
        /// <param name="_settings">Settings objekt</param>
        public void SetAppSettings(string _website, string _appname, MelrefenUteSettings _settings)
        {
            try
            {
                // Opens the web.config that applies to the application path, for example
                // "/MinWebApp" under the given site.
                Configuration conf = srvManager.GetWebConfiguration(_website, "/" + _appname);
                ConfigurationSection sec = conf.GetSection("appSettings");

                ConfigurationElement authenticationConfig = conf.GetSection("system.web/authentication");

                ConfigurationElement forms = authenticationConfig.GetChildElement("forms");

                // Settings hold timeouts as whole minutes, so Timeout = 30 is written as the
                // TimeSpan 00:30:00.
                forms.GetAttribute("timeout").Value = new TimeSpan(0, _settings.Timeout, 0);

                ConfigurationElement sessionState = conf.GetSection("system.web/sessionState");
                sessionState.GetAttribute("timeout").Value = new TimeSpan(0, _settings.SessionTimeout, 0);


                // Only keys already present in appSettings are updated; a missing key is not
                // added, and other keys are left alone.
                foreach (ConfigurationElement element in sec.GetCollection())
                {
                    if (element.Attributes["key"].Value.ToString() == "MelrefenServerUrl")
                    {
                        element.SetAttributeValue("value", _settings.MelrefenServerUrl);
                    }
                    else if (element.Attributes["key"].Value.ToString() == "MelrefenTCPServer")
                    {
                        element.SetAttributeValue("value", _settings.MelrefenTCPServer);
                    }
                    else if (element.Attributes["key"].Value.ToString() == "MinimumPassordLengde")
                    {
                        // An empty or null password length falls back to "5".
                        element.SetAttributeValue("value", String.IsNullOrEmpty(_settings.PassordLengde) ? "5" : _settings.PassordLengde);
                    }
                    else if (element.Attributes["key"].Value.ToString() == "MobilZoom")
                    {
                        // Empty zoom values fall back to "0", here and for WebZoom below.
                        element.SetAttributeValue("value", String.IsNullOrEmpty(_settings.MobilZoom) ? "0" : _settings.MobilZoom);
                    }
                    else if (element.Attributes["key"].Value.ToString() == "WebZoom")
                    {
                        element.SetAttributeValue("value", String.IsNullOrEmpty(_settings.WebZoom) ? "0" : _settings.WebZoom);
                    }
                }

                // Lagre
                srvManager.CommitChanges();
            }
            catch (Exception e)
            {
                // The timeout and appSettings edits are only saved by the CommitChanges above, so
                // an exception before it saves none of them.
                throw e;
            }
        }

        /// <summary>
        /// Henter settings i AppSettings (WEB.CONFIG)
        /// </summary>
        /// <param name="_website">IIS navn</param>
        /// <param name="_appname">Applikasjon navn</param>
        public MelrefenUteSettings GetSettings(string _website, string _appname)
        {
            // Any property whose key is missing from appSettings keeps the value it had on
            // construction.
            MelrefenUteSettings settings = new MelrefenUteSettings();

            try
            {
                Configuration conf = srvManager.GetWebConfiguration(_website, "/" + _appname);
                ConfigurationSection sec = conf.GetSection("appSettings");

                object formsTimeout = conf.GetSection("system.web/authentication").GetChildElement("forms").GetAttributeValue("timeout");
                object sessionTimeout = conf.GetSection("system.web/sessionState").GetAttributeValue("timeout");

                ConfigurationElementCollection coll = sec.GetCollection();

                // TotalMinutes is cut to a whole number, so a timeout of 00:20:00 gives 20 and
                // 00:01:30 gives 1.
                settings.Timeout = (int)((TimeSpan)formsTimeout).TotalMinutes;
                settings.SessionTimeout = (int)((TimeSpan)sessionTimeout).TotalMinutes;

                foreach (ConfigurationElement element in coll)
                {
                    if (element.Attributes["key"].Value.ToString() == "MelrefenServerUrl")
                    {
                        settings.MelrefenServerUrl = element.GetAttributeValue("value").ToString();
                    }
                    else if (element.Attributes["key"].Value.ToString() == "MelrefenTCPServer")
                    {
                        settings.MelrefenTCPServer = element.GetAttributeValue("value").ToString();
                    }
                    else if (element.Attributes["key"].Value.ToString() == "MinimumPassordLengde")
                    {
                        settings.PassordLengde = element.GetAttributeValue("value").ToString();
                    }
                    else if (element.Attributes["key"].Value.ToString() == "MobilZoom")
                    {
                        settings.MobilZoom = element.GetAttributeValue("value").ToString();
                    }
                    else if (element.Attributes["key"].Value.ToString() == "WebZoom")
                    {
                        settings.WebZoom = element.GetAttributeValue("value").ToString();
                    }
                }
            }
            catch (Exception e)
            {
                // Only the message is kept in the rethrown exception.
                throw new Exception(e.Message);
            }

            return settings;
        }

        /// <summary>
        /// Sjekker om applikasjonen alt er opprettet
        /// </summary>
        /// <param name="_website">IIS website</param>
        /// <param name="_appName">Applikasjon navn</param>
        /// <returns>Boolean</returns>
        public bool ApplicationExists(string _website, string _appName)
        {
            bool exist = false;

            foreach (Application app in srvManager.Sites[_website].Applications)
            {
                // The root application "/" is skipped; other paths lose their leading slash and
                // are compared without regard to case, so "/MinWebApp" matches "minwebapp".
                if (app.Path != "/" & app.Path.Substring(1).ToLower() == _appName.ToLower())
                {
                    exist = true;
                }
            }

            return exist;
        }

        public List<string> GetApplications(string _website)
        {
            // Resolving the site root first means an unknown site fails before the loop.
            string rootPath = GetWebsitePath(_website);
            List<string> ret = new List<string>();

            foreach (Application app in srvManager.Sites[_website].Applications)
            {
                // Ikke ta med root
                if (app.Path.Substring(1) != "")
                {
                    // The application folder is looked for directly beneath the site's root
                    // physical path, not at the application's own physical path.
                    string appPath = Path.Combine(rootPath, app.Path.Substring(1));
                    var timeregPath = Path.Combine(appPath, "bin", "Melrefen_TimeReg.dll");
                    // Er det en timereg app
                    string path = Path.Combine(appPath, "bin", "MelrefenUte.dll");

                    // An application is listed when either of the two assemblies is found in its
                    // bin folder.
                    if (File.Exists(timeregPath) || File.Exists(path))
                    {
                        // Names are returned without the leading slash, ready to pass back as an
                        // application name to the other methods.
                        ret.Add(app.Path.Substring(1));
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Sletter mappe med innhold
        /// </summary>
        /// <param name="_dirpath">Mappe</param>
        public void DeleteAll(string _dirpath)
        {
            try
            {
                // Clears the folder's contents but leaves the folder itself in place.
                DirectoryInfo dirInfo = new DirectoryInfo(_dirpath);

                foreach (FileInfo file in dirInfo.GetFiles())
                {
                    file.Delete();
                }

                foreach (DirectoryInfo folder in dirInfo.GetDirectories())
                {
                    // Recursive delete removes each subfolder with everything inside it.
                    folder.Delete(true);
                }
            }
            catch (Exception e)
            {
                // Only the message is kept in the rethrown exception.
                throw new Exception(e.Message);
            }
        }

        public void Dispose()
        {
            // Releases the ServerManager; the helper is not usable afterwards.
            if (this.srvManager != null)
                this.srvManager.Dispose();
        }
    }
}
