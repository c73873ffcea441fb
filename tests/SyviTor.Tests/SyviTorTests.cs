/*
 * Runs the SyviTor installer end to end against a temporary IIS configuration and a local update
 * server. Each test gets a fresh temp directory holding an applicationHost.config, whose path is
 * published through the IIS_APPHOST_CONFIG environment variable, and a fresh copy of Versions.xml
 * in the fixture's catalogue file. UpdateServer.exe is started once for the test class and rereads
 * that catalogue on every request, so a test can add a release just by editing the file. Tests
 * drive SilentSetup in-process, SyviTor.exe under mono, IISHelper directly, or the Install window,
 * then read the deployed DLL version, application pool and web.config back from disk.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using SyviTor.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyviTor.Tests
{
    /// <summary>
    /// Stand-in oppdateringsserveren, startet med en egen kopi av katalogen
    /// </summary>
    public sealed class UpdateServerFixture : IDisposable
    {
        private readonly Process server;

        public UpdateServerFixture()
        {
            // Catalogue is already set here, because auto-property initializers run before the
            // constructor body; it starts as an empty temp file and is filled by each test's
            // constructor.
            server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(SyviTorTests.Dir, "UpdateServer.exe")}\" \"{Catalogue}\"") { UseShellExecute = false });
            // Polls the versions URL up to 50 times, 200 ms apart (about 10 seconds), returning at
            // the first successful download; if none succeeds the constructor still returns and
            // the tests fail later when they download.
            for (int i = 0; i < 50; i++)
            {
                try
                {
                    new WebClient().DownloadString(Util.DOWNLOADAVAILABLEVERSIONSURL);
                    return;
                }
                catch (WebException)
                {
                    Thread.Sleep(200);
                }
            }
        }

        public string Catalogue { get; } = Path.GetTempFileName();

        /// <summary>
        /// Kills the server when the whole test class is done.
        /// </summary>
        public void Dispose() => server.Kill();
    }

    public class SyviTorTests : IClassFixture<UpdateServerFixture>, IDisposable
    {
        /// <summary>
        /// SyviTor.exe, UpdateServer.exe, Versions.xml and the webapp template are all read from
        /// here.
        /// </summary>
        internal static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        private const string Site = "Default Web Site";
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own unique temp
        /// directory.
        /// </summary>
        private readonly string iis = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        private readonly string appHost;
        private readonly UpdateServerFixture server;

        public SyviTorTests(UpdateServerFixture server)
        {
            this.server = server;
            // Overwrites the catalogue so a release added by an earlier test does not leak into
            // the next one.
            File.Copy(Path.Combine(Dir, "Versions.xml"), server.Catalogue, true);
            appHost = Path.Combine(iis, "applicationHost.config");
            // Two pools and one site whose root application maps to wwwroot; the net.tcp binding
            // sits beside the http one so that the http port query is expected to return only 80.
            File.WriteAllText(appHost, $@"<configuration><system.applicationHost>
<applicationPools><add name=""DefaultAppPool"" /><add name=""MelrefenAppPool"" /></applicationPools>
<sites><site name=""{Site}""><application path=""/""><virtualDirectory path=""/"" physicalPath=""{App("")}"" /></application>
<bindings><binding protocol=""http"" bindingInformation=""*:80:"" /><binding protocol=""net.tcp"" bindingInformation=""808:*"" /></bindings></site></sites>
</system.applicationHost></configuration>");
            // This variable is process-wide, as is Console.Out, which is one reason the assembly
            // attribute turns off parallel tests.
            Environment.SetEnvironmentVariable("IIS_APPHOST_CONFIG", appHost);
        }

        /// <summary>
        /// Removes the whole tree, including every application installed during the test.
        /// </summary>
        public void Dispose() => Directory.Delete(iis, true);

        private string App(string name) => Path.Combine(iis, "wwwroot", name);

        /// <summary>
        /// Reads the version from the file's metadata without loading the assembly.
        /// </summary>
        private Version DllVersion(string name) => AssemblyName.GetAssemblyName(Path.Combine(App(name), "bin", "MelrefenUte.dll")).Version;

        /// <summary>
        /// Single throws if the application is missing or listed twice; the result is null when it
        /// has no applicationPool attribute.
        /// </summary>
        private string AppPool(string name) => (string)XDocument.Load(appHost).Descendants("application").Single(a => (string)a.Attribute("path") == "/" + name).Attribute("applicationPool");

        private string[] Settings(string name)
        {
            var web = XDocument.Load(Path.Combine(App(name), "web.config"));
            // Every add element's value in document order, followed by the forms and sessionState
            // timeouts; an install with -d45 gives seven strings ending in "45", "45".
            return web.Descendants("add").Select(a => (string)a.Attribute("value"))
                .Concat(web.Descendants().Where(e => e.Name == "forms" || e.Name == "sessionState").Select(e => (string)e.Attribute("timeout"))).ToArray();
        }

        private static (int, string) Mono(string exe, string arguments)
        {
            var start = new ProcessStartInfo("mono", $"\"{exe}\" {arguments}") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(start))
            {
                // Stdout is read to the end before waiting, so a full pipe buffer cannot stall the
                // child process.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        /// <summary>
        /// SilentSetup med parametrene slik kommandolinjen gir dem, exe-stien først
        /// </summary>
        private static string Run(params string[] param)
        {
            var console = Console.Out;
            var output = new StringWriter();
            // Output is restored in finally even if setup throws, so later tests still write to
            // the real console.
            Console.SetOut(output);
            try
            {
                new SilentSetup(new[] { Path.Combine(Dir, "SyviTor.exe") }.Concat(param).ToArray());
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void Help_PrintsBothParameterListsAndExitsZero()
        {
            var (code, output) = Mono(Path.Combine(Dir, "SyviTor.exe"), "-?");
            Assert.Equal(0, code);
            Assert.Contains("Parametere for ny installasjon", output);
            Assert.Contains("Parametere for oppgradering", output);
        }

        [Fact]
        public void IISHelper_AddsApplicationsAndKeepsTheirSettings()
        {
            Directory.CreateDirectory(Path.Combine(App("Gammel"), "bin"));
            // Gives the Gammel folder a bin DLL and the template web.config, so it exists on disk
            // as an installed application.
            File.WriteAllText(Path.Combine(App("Gammel"), "bin", "Melrefen_TimeReg.dll"), "");
            File.Copy(Path.Combine(Dir, "webapp", "web.config"), Path.Combine(App("Gammel"), "web.config"));
            using (var helper = new IISHelper())
            {
                Assert.Equal(new[] { 80 }, helper.GetUsedHttpPorts());
                Assert.True(helper.AddApplication(Site, "Tom", App("Tom"), "MelrefenAppPool"));
                Assert.True(helper.AddApplication(Site, "Gammel", App("Gammel"), "DefaultAppPool"));
                // Lowercase "tom" is expected to match Tom, so the lookup is case-insensitive.
                Assert.True(helper.ApplicationExists(Site, "tom"));
                Assert.False(helper.ApplicationExists(Site, "Ingen"));
                // Expected back as "7", "1", "0", with 45 used for both Timeout and
                // SessionTimeout.
                helper.SetAppSettings(Site, "Gammel", new MelrefenUteSettings("http://srv:30", "srv:1640", 7, true, false, 45));
            }
            // A second helper checks that the first one's changes were saved; Tom has no folder
            // and is expected to be left out of the list.
            using (var helper = new IISHelper())
            {
                Assert.Equal(new[] { "Gammel" }, helper.GetApplications(Site));
                var s = helper.GetSettings(Site, "Gammel");
                Assert.Equal(("http://srv:30", "srv:1640", "7", "1", "0", 45, 45), (s.MelrefenServerUrl, s.MelrefenTCPServer, s.PassordLengde, s.MobilZoom, s.WebZoom, s.Timeout, s.SessionTimeout));
            }
            Assert.Equal("MelrefenAppPool", AppPool("Tom"));
        }

        [Fact]
        public void Install_PutsNewestReleaseIntoSiteOnceOnly()
        {
            // Spaces in the site name are written as % on the command line.
            Assert.Contains("**FERDIG**", Run("-i", "-wDefault%Web%Site", "-aMelrefenAppPool", "-smelrefen.local", "-p1640", "-nMinWebApp", "-d45"));
            Assert.Equal(new Version(3, 2, 0, 0), DllVersion("MinWebApp"));
            Assert.True(Directory.Exists(Path.Combine(App("MinWebApp"), "Upload")));
            Assert.Equal("MelrefenAppPool", AppPool("MinWebApp"));
            // Server and port give both the http URL and host:port; -d45 fills both timeouts.
            var settings = new[] { "http://melrefen.local:1640", "melrefen.local:1640", "3", "0", "0", "45", "45" };
            Assert.Equal(settings, Settings("MinWebApp"));

            // A second install under the same name must be refused and must leave
            // applicationHost.config and web.config unchanged.
            var appHostBefore = File.ReadAllText(appHost);
            Assert.Contains("Navnet MinWebApp eksisterer fra før", Run("-i", "-wDefault%Web%Site", "-aDefaultAppPool", "-sannen", "-p1", "-nMinWebApp"));
            Assert.Equal(appHostBefore, File.ReadAllText(appHost));
            Assert.Equal(settings, Settings("MinWebApp"));
        }

        [Fact]
        public void Upgrade_ReplacesFilesByNewerReleaseAndKeepsSettings()
        {
            // Upgrading an unknown name must fail without creating its folder.
            Assert.Contains("Finner ikke Ingen", Run("-o", "-wDefault%Web%Site", "-nIngen"));
            Assert.False(Directory.Exists(App("Ingen")));

            Run("-i", "-wDefault%Web%Site", "-aDefaultAppPool", "-smelrefen.local", "-p1640", "-nMinWebApp");
            var settings = Settings("MinWebApp");
            // The marker shows whether files were replaced: a same-version upgrade keeps it, while
            // -f forces a reinstall that removes it.
            var marker = Path.Combine(App("MinWebApp"), "gammel.txt");
            File.WriteAllText(marker, "");
            Assert.Contains("Samme versjon", Run("-o", "-wDefault%Web%Site", "-nMinWebApp"));
            Assert.True(File.Exists(marker));
            Assert.Contains("Oppgraderingen er fullført", Run("-o", "-wDefault%Web%Site", "-nMinWebApp", "-f"));
            Assert.False(File.Exists(marker));

            var catalogue = XDocument.Load(server.Catalogue);
            // The server rereads the catalogue per request, so the next upgrade sees 3.4.0 as
            // newer than the installed 3.2.0.
            catalogue.Root.Add(new XElement("Datafangst", new XElement("Version", "3.4.0"), new XElement("Release", "2026-12-10"), new XElement("Beta", "0")));
            catalogue.Save(server.Catalogue);
            Assert.Contains("Oppgraderer fra 3.2.0 -> 3.4.0", Run("-o", "-wDefault%Web%Site", "-nMinWebApp"));
            Assert.Equal(new Version(3, 4, 0, 0), DllVersion("MinWebApp"));
            Assert.Equal(settings, Settings("MinWebApp"));
        }

        [Fact]
        public void SyviTorExeAlone_InstallsFromCommandLine()
        {
            // Only these three files are copied, to check the exe runs without the rest of the
            // build output.
            var alone = Directory.CreateDirectory(Path.Combine(iis, "alene")).FullName;
            foreach (var file in new[] { "SyviTor.exe", "SyviTor.exe.config", "libkernel32.so" })
            {
                File.Copy(Path.Combine(Dir, file), Path.Combine(alone, file));
            }
            var (code, output) = Mono(Path.Combine(alone, "SyviTor.exe"), "-i -wDefault%Web%Site -aDefaultAppPool -slocalhost -p1640 -nMinWebApp");
            Assert.Equal(0, code);
            Assert.Contains("**FERDIG**", output);
            Assert.Equal(new Version(3, 2, 0, 0), DllVersion("MinWebApp"));
        }

        [Fact]
        public void InstallWindow_InstallsFromItsFields()
        {
            using (var window = new Install())
            {
                // The window is shown before its fields are set and Start is clicked.
                window.Show();
                T Find<T>(string name) where T : Control => (T)window.Controls.Find(name, true)[0];
                Find<ComboBox>("cmbWebsite").SelectedItem = Site;
                // cmbAppName is not a DropDownList, so Text can hold a new name, here one with a
                // space.
                Find<ComboBox>("cmbAppName").Text = "Vindu App";
                Find<ComboBox>("cmbAppPool").SelectedItem = "MelrefenAppPool";
                Find<TextBox>("txtServer").Text = "melrefen.local";
                Find<TextBox>("txtPort").Text = "1640";
                Find<Button>("btnStart").PerformClick();
                var output = Find<TextBox>("txtOutput");
                // Processes pending window messages until txtOutput gets any text or one minute
                // passes.
                for (var start = DateTime.Now; output.Text == "" && DateTime.Now - start < TimeSpan.FromMinutes(1);)
                {
                    Application.DoEvents();
                }
                Assert.Contains("**FERDIG**", output.Text);
            }
            Assert.Equal("MelrefenAppPool", AppPool("Vindu App"));
            // Index 1 is the second add value, the host:port server setting.
            Assert.Equal("melrefen.local:1640", Settings("Vindu App")[1]);
        }
    }
}
