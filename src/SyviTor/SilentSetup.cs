/*
 * Runs an unattended install or upgrade of an IIS web application, configured only by command-line
 * arguments. The constructor parses the arguments and then runs the chosen task, so all work
 * happens during construction. Both paths validate against IIS, which also sets
 * WebApplicationPath. They then pick the last non-beta entry of the published version list,
 * download and extract its zip into that path, write the app settings and grant IIS_IUSRS write
 * access to its Upload folder. Install builds fresh settings from the arguments, while upgrade
 * reads the existing settings before clearing the folder and writes them back afterwards.
 */
using SyviTor.Models;
using System;
using System.Linq;

namespace SyviTor
{
    public class SilentSetup
    {
        /// <summary>
        /// The default of 30 is replaced by -d; on install it becomes both Timeout and
        /// SessionTimeout of the written settings.
        /// </summary>
        public int LogoutDelay { get; set; } = 30;
        /// <summary>
        /// Parsing must come first because StartTask reads every field it sets; all install or
        /// upgrade work runs inside this constructor.
        /// </summary>
        public SilentSetup(string[] param)
        {
            this.ProcessParameters(param);
            this.StartTask();
        }

        public SetupType setupType { get; private set; }
        public string WebApplicationPath { get; set; }
        public string IISWebSite { get; set; }
        public string IISApplicationPool { get; set; }
        public string ServerAddress { get; set; }
        public int ServerPort { get; set; }
        public string AppName { get; set; }
        public bool ForceUpdate { get; set; } = false;
        public InstallItem currentInstallItem { get; set; }

        private void StartTask()
        {
            // Any setupType other than Ïnstall runs the upgrade path.
            if (this.setupType == SetupType.Ïnstall)
            {
                StartInstall();
            }
            else
            {
                StartUpgrade();
            }
        }
        public void StartInstall()
        {
            Console.WriteLine("\n** Starter installasjon av cordelute(" + this.AppName + ")");
            // ValidateInstall also sets WebApplicationPath, which the extraction and permission
            // steps below depend on.
            if (this.ValidateInstall(this.IISWebSite, this.AppName, this.IISApplicationPool))
            {
                var downLoadZip = System.IO.Path.Combine(
                    System.AppDomain.CurrentDomain.BaseDirectory, Util.DOWNLOADFILE);
                // LastOrDefault picks the last non-beta entry in the order the version list was
                // read, not the highest number; with no such entry the method ends without a
                // message.
                currentInstallItem = (from x in Util.GetAppVersions() where x.Beta == false select x).LastOrDefault();
                if (currentInstallItem != null)
                {
                    Console.WriteLine("Laster ned filer .....");
                    // DownloadFile ends the process on any error, so extraction only runs on a
                    // downloaded file.
                    Util.DownloadFile(currentInstallItem.Version, downLoadZip);
                    Console.WriteLine("Pakker ut filer .....");
                    Util.ExtractZip(downLoadZip, this.WebApplicationPath);
                    Console.WriteLine("Installerer web app .....");
                    using (IISHelper iis = new IISHelper())
                    {
                        iis.AddApplication(this.IISWebSite, this.AppName, this.WebApplicationPath, this.IISApplicationPool);
                        iis.SetAppSettings(this.IISWebSite, this.AppName,
                            new MelrefenUteSettings(
                                  string.Format("http://{0}", this.ServerAddress) + ":" + this.ServerPort
                               , this.ServerAddress + ":" + this.ServerPort
                               , 3
                               , false
                               , false
                               , this.LogoutDelay));
                    }
                    // A failure here, such as a missing Upload folder, only prints a message; the
                    // run still reports done.
                    Util.SetFolderPermission("IIS_IUSRS", System.IO.Path.Combine(this.WebApplicationPath, "Upload"));
                    Console.WriteLine("\n**FERDIG**");
                }
            }
            
        }
        private void StartUpgrade()
        {
            Console.WriteLine("\n** Starter Oppgradering av cordelute(" + this.AppName + ")");
            if (this.ValidateUpgrade(this.IISWebSite, this.AppName, this.IISApplicationPool))
            {

                var downLoadZip = System.IO.Path.Combine(
                    System.AppDomain.CurrentDomain.BaseDirectory, Util.DOWNLOADFILE);
                currentInstallItem = (from x in Util.GetAppVersions() where x.Beta == false select x).LastOrDefault();
                if (currentInstallItem != null)
                {
                    // Empty when neither known assembly is in the app's bin folder, so a non-empty
                    // listed version never matches and the upgrade proceeds.
                    var iisver = Util.getIISAppVersion(this.IISWebSite, this.AppName);
                    // -f skips this check and reinstalls the same version.
                    if (iisver == currentInstallItem.Version && !ForceUpdate)
                    {
                        Console.WriteLine("Samme versjon : " + iisver + " -> " + currentInstallItem.Version + "\navbryter oppgradering!!");
                        return;
                    }
                    Console.WriteLine("Oppgraderer fra " + iisver + " -> " + currentInstallItem.Version);
                    Console.WriteLine("Laster ned filer .....");
                    Util.DownloadFile(currentInstallItem.Version, downLoadZip);
                    Console.WriteLine("Oppgraderer .....");
                    MelrefenUteSettings settings;
                    //delete app files
                    using (IISHelper iis = new IISHelper())
                    {
                        // Settings are read before DeleteAll clears the application path, so they
                        // can be written back unchanged after the new files are extracted.
                        settings = iis.GetSettings(this.IISWebSite, this.AppName);
                        iis.DeleteAll(this.WebApplicationPath);
                    }
                    Util.ExtractZip(downLoadZip, this.WebApplicationPath);
                    using (IISHelper iis = new IISHelper())
                    {
                        iis.SetAppSettings(this.IISWebSite, this.AppName, settings);
                    }
                    Util.SetFolderPermission("IIS_IUSRS", System.IO.Path.Combine(this.WebApplicationPath, "Upload"));
                    Console.WriteLine("\nOppgraderingen er fullført");
                }
            }
        }
        /// <summary>
        /// Returns false and prints the message when the application is missing or any IIS call
        /// throws. WebApplicationPath is set to the site's physical path plus the app name before
        /// the existence check, so it is set even when that check fails.
        /// </summary>
        private bool ValidateUpgrade(string _website, string _appname, string _applicationpool)
        {
            bool result = true;
            try
            {
                using (IISHelper iis = new IISHelper())
                {
                    this.WebApplicationPath = System.IO.Path.Combine(iis.GetWebsitePath(_website), _appname);
                    if (!iis.ApplicationExists(_website, _appname))
                    {
                        result = false;
                        throw new Exception("Finner ikke " + _appname);
                    }
                }
                
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Install needs a fresh name: it fails when IIS already has the application or the folder
        /// exists. Example: site path C:\inetpub\wwwroot with -nTimer requires that
        /// C:\inetpub\wwwroot\Timer does not exist yet.
        /// </summary>
        private bool ValidateInstall(string _website, string _appname, string _applicationpool)
        {
            bool result = true;
            try
            {
                using (IISHelper iis = new IISHelper())
                {
                    this.WebApplicationPath = System.IO.Path.Combine(iis.GetWebsitePath(_website), _appname);
                    if (iis.ApplicationExists(_website, _appname) || System.IO.Directory.Exists(this.WebApplicationPath))
                    {
                        result = false;
                        throw new Exception("Navnet " + _appname + " eksisterer fra før.\nDu må velge et unikt navn.");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Each argument's first two characters pick the option and the rest is its value, with
        /// every "%" turned into a space, e.g. "-wDefault%Web%Site" gives "Default Web Site".
        /// Matching is case-sensitive, unknown prefixes are ignored and a repeated option
        /// overwrites the earlier one. An argument shorter than two characters throws, as do
        /// non-numeric -p or -d values.
        /// </summary>
        private void ProcessParameters(string[] param)
        {
            foreach (string o in param)
            {
                string val = o.Replace("%", " ");
                switch (o.Substring(0, 2))
                {
                    case "-i":
                        this.setupType = SetupType.Ïnstall;
                        break;
                    case "-o":
                        this.setupType = SetupType.Oppgradering;
                        break;
                    case "-f":
                        this.ForceUpdate = true;
                        break;
                    case "-w":
                        this.IISWebSite = val.Substring(2, o.Length - 2);
                        break;
                    case "-a":
                        this.IISApplicationPool = val.Substring(2, o.Length - 2);
                        break;
                    case "-s":
                        this.ServerAddress = val.Substring(2, o.Length - 2);
                        break;
                    case "-p":
                        this.ServerPort = Convert.ToInt32(val.Substring(2, o.Length - 2));
                        break;
                    case "-n":
                        this.AppName = val.Substring(2, o.Length - 2);
                        break;
                    case "-d":
                        this.LogoutDelay = Convert.ToInt32(val.Substring(2, o.Length - 2));
                        break;
                }
            }
        }
    }
}
