/*
 * Static helpers for the setup's network, file and IIS work: reading the published version list as
 * XML, downloading a version's zip, extracting it, granting folder write access, and reading IIS
 * and installed-app versions. Download and version-list errors, and extraction exceptions, print
 * their message and end the process with exit code -1, so callers never get an exception from
 * them; permission errors return false instead. The Version of an item from the list is appended
 * to the download URL to fetch that release.
 */
using SyviTor.Models;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.AccessControl;
using System.Xml;

namespace SyviTor
{
    public class Util
    {
        /// <summary>
        /// The chosen version string is appended unencoded, e.g. version 2.3.1 gives ...?ver=2.3.1.
        /// </summary>
        public const string DOWNLOADURL = "http://update.example/MelrefenUte/DownloadDatafangstEx.php?ver=";
        public const string DOWNLOADAVAILABLEVERSIONSURL = "http://update.example/MelrefenUte/GetAvailableDatafangstVersions.php";
        /// <summary>
        /// Saved in the program's base directory, so every run downloads to, and overwrites, the
        /// same file.
        /// </summary>
        public const string DOWNLOADFILE = "Webtimereg.zip";

        /// <summary>
        /// Credentials are sent only when both user and password are non-null.
        /// </summary>
        public static void DownloadFile(string version, string _localPath, string _user = null, string _pass = null)
        {
            String remoteUri = DOWNLOADURL + version;

            using (System.Net.WebClient myWebClient = new System.Net.WebClient())
            {
                // system proxy (if defined) bypass slow system proxy detection
                myWebClient.Proxy = null;
                try
                {
                    // Download the Web resource and save it to the local path.
                    if (_user != null && _pass != null) {
                        myWebClient.Credentials = new NetworkCredential(_user, _pass);
                    }
                    // Synchronous: returns once the whole file is written to _localPath.
                    myWebClient.DownloadFile(new Uri(remoteUri), _localPath);

                }
                catch (UriFormatException ex)
                {
                    Console.WriteLine(ex.Message);
                    System.Environment.Exit(-1);
                }
                catch (Exception ex)
                {
                    // Every other error also ends the process with -1, so the method returns only
                    // after a complete download.
                    Console.WriteLine(ex.Message);
                    System.Environment.Exit(-1);
                }
            }
        }
        /// <summary>
        /// Returns false without a message when the source file is missing and true after
        /// extracting; any exception during reading or extraction prints it and ends the process
        /// with -1.
        /// </summary>
        public static bool ExtractZip(String sourcePath, String destinationPath)
        {
            bool result = false;
            try
            {
                if (File.Exists(sourcePath))
                {
                    using (ZipFile zip = ZipFile.Read(sourcePath))
                    {
                        zip.ExtractAll(destinationPath);
                        result = true;

                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Environment.Exit(-1);
            }
            return result;
        }
        /// <summary>
        /// Grants the account Write on the folder in two rules: a Set that replaces the account's
        /// existing allow rules on the folder itself, and an inherit-only Add that passes Write to
        /// subfolders and files. Any exception, for example a missing folder, prints its message
        /// and returns false.
        /// </summary>
        public static bool SetFolderPermission(string accountName, string folderPath)
        {
            try
            {
                FileSystemRights systemRights = FileSystemRights.Write;
                InheritanceFlags inheritanceFlags = InheritanceFlags.None;
                bool isSet = false;
                FileSystemAccessRule accessRule = new FileSystemAccessRule(
                accountName, systemRights, inheritanceFlags,
                PropagationFlags.NoPropagateInherit, AccessControlType.Allow);
                DirectoryInfo dInfo = new DirectoryInfo(folderPath);
                DirectorySecurity dSecurity = dInfo.GetAccessControl();
                dSecurity.ModifyAccessRule(AccessControlModification.Set, accessRule, out isSet);
                // Add permission for all files under this folder.
                inheritanceFlags = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;
                FileSystemAccessRule accessRuleFile = new FileSystemAccessRule(
                accountName, systemRights, inheritanceFlags,
                PropagationFlags.InheritOnly, AccessControlType.Allow);
                dSecurity.ModifyAccessRule(AccessControlModification.Add, accessRuleFile, out isSet);
                // Changes made to dSecurity reach the folder only here.
                dInfo.SetAccessControl(dSecurity);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }

        }
        /// <summary>
        /// Expects /Versions/Datafangst elements, each with Version, Release and Beta children and
        /// optional Params/Param entries holding Name and Value. Child names match
        /// case-insensitively and unknown ones are skipped, while the XPath paths are
        /// case-sensitive. Items keep document order, which the setup relies on when it takes the
        /// last non-beta entry.
        /// </summary>
        public static List<InstallItem> GetAppVersions()
        {
            List<InstallItem> items = new List<InstallItem>();

            using (System.Net.WebClient myWebClient = new System.Net.WebClient())
            {
                // system proxy (if defined) bypass slow system proxy detection
                myWebClient.Proxy = null;
                try
                {
                    //download versions
                    System.IO.Stream resultStream = myWebClient.OpenRead(Util.DOWNLOADAVAILABLEVERSIONSURL);
                    XmlDocument xdoc = new XmlDocument();
                    // With no resolver, DTDs and external entities referenced by the downloaded
                    // XML are not fetched.
                    xdoc.XmlResolver = null;
                    xdoc.Load(resultStream);
                    XmlNodeList nodeList = xdoc.SelectNodes("/Versions/Datafangst");
                    
                    foreach (XmlNode node in nodeList)
                    {
                        InstallItem itm = new InstallItem();
                        XmlNodeList paramList = node.SelectNodes("Params/Param");
                        foreach (XmlNode n in node.ChildNodes)
                        {
                            switch (n.Name.ToLower())
                            {
                                case "version":
                                    itm.Version = n.InnerText;
                                    break;
                                case "release":
                                    itm.Release = n.InnerText;
                                    break;
                                case "beta":
                                    // Only the exact text "1" marks a beta; "true" or "0" leave it
                                    // false.
                                    itm.Beta = n.InnerText == "1";
                                    break;
                                default:
                                    break;
                            }
                        }
                        //check for extended param
                        if (paramList.Count > 0)
                        {
                            List<SetupParam> lst = new List<SetupParam>();
                            foreach (XmlNode p in paramList)
                            {
                                SetupParam sp = new SetupParam();
                                foreach (XmlNode n in p.ChildNodes)
                                {
                                    switch (n.Name.ToLower())
                                    {
                                        case "name":
                                            sp.Name = n.InnerText;
                                            break;
                                        case "value":
                                            sp.Value = n.InnerText;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                lst.Add(sp);
                            }
                            // The parameter list is set only when at least one Param exists.
                            itm.SetParamList(lst);
                        }
                        items.Add(itm);
                    }


                }
                catch (UriFormatException ex)
                {
                    Console.WriteLine(ex.Message);
                    System.Environment.Exit(-1);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    System.Environment.Exit(-1);
                }
                // Reached only after a successful parse, since every failure exits; the list is
                // empty when there are no Datafangst elements.
                return items;
            }
        }
        /// <summary>
        /// Reads the IIS major and minor version from the InetStp registry key; returns 0.0 when
        /// the key or either value is missing.
        /// </summary>
        public static Version GetIISVersion()
        {
            using (var componentskey = Microsoft.Win32.Registry.LocalMachine
                .OpenSubKey("Software\\Microsoft\\InetStp", false))
            {
                if (componentskey == null)
                    return new Version(0, 0);
                int majorVersion = (int)componentskey.GetValue("MajorVersion", -1);
                int minorVersion = (int)componentskey.GetValue("MinorVersion", -1);
                if (majorVersion == -1 || minorVersion == -1)
                    return new Version(0, 0);
                return new Version(majorVersion, minorVersion);
            }
        }
        /// <summary>
        /// Reads the installed app's version from its assembly in bin, trying Melrefen_TimeReg.dll
        /// before MelrefenUte.dll. Returns an empty string when both are missing, or prints a
        /// message when the site or app name is empty.
        /// </summary>
        public static string getIISAppVersion(string _website, string _appname)
        {
            string result = string.Empty;

            if (!string.IsNullOrEmpty(_website) && !string.IsNullOrEmpty(_appname))
            {
                using (IISHelper iis = new IISHelper())
                {
                    var appFolder = System.IO.Path.Combine(iis.GetWebsitePath(_website), _appname);
                    var fileName = System.IO.Path.Combine(appFolder, "bin", "Melrefen_TimeReg.dll");
                    var fileName2 = System.IO.Path.Combine(appFolder, "bin", "MelrefenUte.dll");
                    if (System.IO.File.Exists(fileName))
                    {
                        result = System.Reflection.AssemblyName.GetAssemblyName(fileName).Version.ToString().Substring(0, 6).TrimEnd(new char[] { '.' });
                    }
                    else if (System.IO.File.Exists(fileName2))
                    {
                        result = System.Reflection.AssemblyName.GetAssemblyName(fileName2).Version.ToString().Substring(0, 6).TrimEnd(new char[] { '.' });
                    }

                }
            }
            else
            {
                Console.WriteLine("Du må velge en web app som skal oppgraderes!");
            }
            return result;
        }
    }
}
