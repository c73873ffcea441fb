// Stand-in for oppdateringsserveren http://update.example/MelrefenUte/ som Util sine konstanter peker på (se README).
// Start: mono UpdateServer.exe <katalogfil>. Lytter på 127.0.0.1 port 80 for verten update.example
// (linjen "127.0.0.1 update.example" i /etc/hosts) og svarer på
//   GetAvailableDatafangstVersions.php: katalogen, lest på nytt ved hver forespørsel;
//   DownloadDatafangstEx.php?ver=V: en zip av malen webapp/ ved siden av, med bin/MelrefenUte.dll i versjon V.
namespace UpdateServer
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Reflection.Emit;
    using System.Xml.Linq;
    using Ionic.Zip;

    static class Program
    {
        private static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://update.example/MelrefenUte/");
            listener.Start();
            Console.WriteLine("Lytter på http://update.example/MelrefenUte/ med katalogen " + args[0]);
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    var body = Answer(context.Request, args[0]);
                    context.Response.StatusCode = body == null ? 404 : 200;
                    context.Response.OutputStream.Write(body ?? new byte[0], 0, body?.Length ?? 0);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private static byte[] Answer(HttpListenerRequest request, string catalogue)
        {
            switch (request.Url.AbsolutePath)
            {
                case "/MelrefenUte/GetAvailableDatafangstVersions.php":
                    return File.ReadAllBytes(catalogue);
                case "/MelrefenUte/DownloadDatafangstEx.php":
                    var version = request.QueryString["ver"];
                    return XDocument.Load(catalogue).Descendants("Version").Any(v => v.Value == version) ? MakeZip(version) : null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Pakker malen webapp/ med bin/MelrefenUte.dll, laget nå med AssemblyVersion lik versjonen
        /// </summary>
        private static byte[] MakeZip(string version)
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            var name = new AssemblyName("MelrefenUte") { Version = new Version(version) };
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, dir);
            assembly.DefineDynamicModule("MelrefenUte", "MelrefenUte.dll");
            assembly.Save("MelrefenUte.dll");
            using (var zip = new ZipFile())
            using (var stream = new MemoryStream())
            {
                zip.AddDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "webapp"));
                zip.AddDirectoryByName("Upload");
                zip.AddFile(Path.Combine(dir, "MelrefenUte.dll"), "bin");
                zip.Save(stream);
                Directory.Delete(dir, true);
                return stream.ToArray();
            }
        }
    }
}
