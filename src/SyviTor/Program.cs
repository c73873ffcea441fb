/*
 * Entry point of the setup tool: with no command-line arguments it checks the installed IIS
 * version and opens the Install form, otherwise it runs SilentSetup from the console and exits
 * with 0 or -1. Before either path runs, an AssemblyResolve handler is hooked in so that
 * assemblies not found by the runtime can be loaded from resources embedded in this executable and
 * cached for later requests.
 */
namespace SyviTor
{
    using System;
    using System.Reflection;
    using System.Windows.Forms;
    using System.Threading.Tasks;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;
    using System.IO;
    using System.Collections.Generic;


    /// <summary>
    /// Kjøring av setup
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Cache of assemblies already loaded from embedded resources, keyed by simple assembly
        /// name.
        /// </summary>
        private static Dictionary<string, Assembly> dlls = new Dictionary<string, Assembly>();

        [DllImport("kernel32.dll")]
        static extern bool AttachConsole(int dwProcessId);

        /// <summary>
        /// Main
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // Hooked in before any other work so that dependency lookups made by the later code
            // can fall back to the embedded resources.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(FindAssembly);

            string[] args = Environment.GetCommandLineArgs();

            try
            {
                // args[0] is the program itself, so a length of 1 means no arguments were given.
                if (args.Length == 1)
                {
                    StartWindowsApp();
                } else
                {
                    // -1 attaches to the parent process's console, so Console output shows in the
                    // window that started the tool.
                    AttachConsole(-1);

                    if (args.Length == 2)
                    {
                        if (args[1] == "-?")
                        {
                            PrintArgumentliste();
                            // "-?" is honoured only when it is the sole argument.
                            Environment.Exit(0);
                        }
                    }


                    Task<SilentSetup> t = Task.Run(() => new SilentSetup(args));
                    // If the SilentSetup constructor throws, Wait rethrows it inside an
                    // AggregateException, which the catch below prints before exiting with -1.
                    t.Wait();

                    Environment.Exit(t.IsFaulted ? -1 : 0);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Environment.Exit(-1);
            }
        }

        private static void StartWindowsApp()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            var version = GetIISVersion();
            // GetIISVersion returns 0.0 when IIS data is absent, so that case also fails this
            // test.
            if (version.Major >= 7)
            {
                Application.Run(new Install());
            }
            else
            {
                string message;
                // A major version of 0 is the marker GetIISVersion uses for IIS not being found.
                if (version.Major != 0)
                {
                    message = $"IIS versjon må være større enn 7.0\n\nInstallert IIS versjon : {version}";

                }
                else
                {
                    message = "IIS versjon må være større enn 7.0\n\nIIS er ikke installert";
                }
                MessageBox.Show(message, "Feil", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public static Version GetIISVersion()
        {
            // Opened read-only; a missing key means IIS is not installed and gives version 0.0.
            using (var componentskey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\InetStp", false)) {
                if (componentskey == null) {
                    return new Version(0, 0);
                }

                // -1 is the default when a value is missing, so either missing value also yields
                // 0.0; IIS 10 gives 10.0.
                int majorVersion = (int)componentskey.GetValue("MajorVersion", -1);
                int minorVersion = (int)componentskey.GetValue("MinorVersion", -1);

                if (majorVersion == -1 || minorVersion == -1)
                {
                    return new Version(0, 0);
                }

                return new Version(majorVersion, minorVersion);
            }
        }

        private static Assembly FindAssembly(object sender, ResolveEventArgs args)
        {
            string assyName = new AssemblyName(args.Name).Name;
            if (dlls.ContainsKey(assyName))
            {
                return dlls[assyName];
            }
            // Embedded resources are named with the "SyviTor." prefix, so "Foo" is read from
            // "SyviTor.Foo.dll".
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream($"SyviTor.{assyName}.dll"))
            {
                if (stream == null)
                {
                    // Returning null lets the runtime's normal load failure go ahead.
                    return null;
                }
                Assembly assembly = Assembly.Load(new BinaryReader(stream).ReadBytes((int)stream.Length));
                // Cached so that later requests for the same name get the same Assembly object
                // instead of loading a second copy.
                dlls[assyName] = assembly;
                return assembly;
            }
        }

        private static void PrintArgumentliste()
        {
            // An asterisk marks a required option; -i starts a new install and -o an upgrade.
            Console.WriteLine("\n\nParametere for ny installasjon");
            Console.WriteLine("*******************************");
            Console.WriteLine("\n\t-i Installasjon");
            Console.WriteLine("\t-w : IIS Website *");
            Console.WriteLine("\t-a : IIS Application pool *");
            Console.WriteLine("\t-n : WebApp navn *");
            Console.WriteLine("\t-s : Server adresse/ip *");
            Console.WriteLine("\t-p : Server port *");
            Console.WriteLine("\t-d : Tidsavbrudd (default:30)\n");
            Console.WriteLine("Eks. syvitor.exe -wDefault%Web%Site -aDefaultAppPool -slocalhost -p1640 -nMinWebApp \n");

            Console.WriteLine("\nParametere for oppgradering");
            Console.WriteLine("****************************");
            Console.WriteLine("\n\t-o : Oppgradering *");
            Console.WriteLine("\t-w : IIS Website *");
            Console.WriteLine("\t-n : WebApp navn *");
            Console.WriteLine("\t-f : Tving oppgradering av samme versjon\n");
            Console.WriteLine("Eks. syvitor.exe -o -wDefault%Web%Site -nMinWebApp -f \n");
        }
    }
}
