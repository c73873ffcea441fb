// Stand-in for IIS og API-et Microsoft.Web.Administration (se README): bare det IISHelper kaller,
// på filen i applicationHost.config-format som miljøvariabelen IIS_APPHOST_CONFIG peker på,
// og på web.config i hver applikasjons mappe.
namespace Microsoft.Web.Administration
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Xml.Linq;

    public sealed class ServerManager : IDisposable
    {
        private readonly string path = Environment.GetEnvironmentVariable("IIS_APPHOST_CONFIG");
        private readonly XDocument doc;
        private readonly List<Configuration> webConfigs = new List<Configuration>();

        public ServerManager()
        {
            doc = XDocument.Load(path);
            var host = doc.Root.Element("system.applicationHost");
            Sites = new SiteCollection();
            Sites.AddRange(host.Element("sites").Elements("site").Select(e => new Site(e)));
            ApplicationPools = host.Element("applicationPools").Elements("add").Select(e => new ApplicationPool((string)e.Attribute("name"))).ToList();
        }

        public SiteCollection Sites { get; }
        public List<ApplicationPool> ApplicationPools { get; }

        public Configuration GetWebConfiguration(string siteName, string virtualPath)
        {
            var physicalPath = Sites[siteName].Applications[virtualPath].VirtualDirectories["/"].PhysicalPath;
            var config = new Configuration(Path.Combine(Environment.ExpandEnvironmentVariables(physicalPath), "web.config"));
            webConfigs.Add(config);
            return config;
        }

        public void CommitChanges()
        {
            doc.Save(path);
            webConfigs.ForEach(c => c.Save());
        }

        /// <summary>
        /// Dispose does nothing in this stub, while the real ServerManager releases the
        /// configuration system it holds.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class ApplicationPool
    {
        internal ApplicationPool(string name) { Name = name; }
        public string Name { get; }
    }

    public sealed class SiteCollection : List<Site>
    {
        public Site this[string name] => Find(s => s.Name == name);
    }

    public sealed class Site
    {
        internal Site(XElement e)
        {
            Name = (string)e.Attribute("name");
            Bindings = e.Element("bindings").Elements("binding").Select(b => new Binding(b)).ToList();
            Applications = new ApplicationCollection(e);
        }

        public string Name { get; }
        public List<Binding> Bindings { get; }
        public ApplicationCollection Applications { get; }
    }

    public sealed class Binding
    {
        internal Binding(XElement e)
        {
            var protocol = (string)e.Attribute("protocol");
            IsIPPortHostBinding = protocol == "http" || protocol == "https";
            if (IsIPPortHostBinding)
            {
                // "ip:port:host", der * er alle adresser
                var info = ((string)e.Attribute("bindingInformation")).Split(':');
                var ip = string.Join(":", info, 0, info.Length - 2).Trim('[', ']');
                EndPoint = new IPEndPoint(ip == "*" ? IPAddress.Any : IPAddress.Parse(ip), int.Parse(info[info.Length - 2]));
            }
        }

        public bool IsIPPortHostBinding { get; }
        public IPEndPoint EndPoint { get; }
    }

    public sealed class ApplicationCollection : List<Application>
    {
        private readonly XElement site;

        internal ApplicationCollection(XElement site) : base(site.Elements("application").Select(e => new Application(e)))
        {
            this.site = site;
        }

        public Application this[string path] => Find(a => string.Equals(a.Path, path, StringComparison.OrdinalIgnoreCase));

        public Application Add(string path, string physicalPath)
        {
            var e = new XElement("application", new XAttribute("path", path),
                new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", physicalPath)));
            site.Add(e);
            var app = new Application(e);
            Add(app);
            return app;
        }
    }

    public sealed class Application
    {
        private readonly XElement e;

        internal Application(XElement e) { this.e = e; }

        public string Path => (string)e.Attribute("path");

        public string ApplicationPoolName
        {
            get => (string)e.Attribute("applicationPool");
            set => e.SetAttributeValue("applicationPool", value);
        }

        public Dictionary<string, VirtualDirectory> VirtualDirectories =>
            e.Elements("virtualDirectory").ToDictionary(v => (string)v.Attribute("path"), v => new VirtualDirectory((string)v.Attribute("physicalPath")));
    }

    public sealed class VirtualDirectory
    {
        internal VirtualDirectory(string physicalPath) { PhysicalPath = physicalPath; }
        public string PhysicalPath { get; }
    }

    public sealed class Configuration
    {
        private readonly string path;
        private readonly XDocument doc;

        internal Configuration(string path)
        {
            this.path = path;
            doc = XDocument.Load(path);
        }

        /// <summary>En seksjon som "appSettings" eller "system.web/authentication"</summary>
        public ConfigurationSection GetSection(string sectionPath)
        {
            return new ConfigurationSection(sectionPath.Split('/').Aggregate(doc.Root, ConfigurationElement.Child));
        }

        internal void Save() => doc.Save(path);
    }

    public class ConfigurationElement
    {
        private readonly XElement element;

        internal ConfigurationElement(XElement element) { this.element = element; }

        internal static XElement Child(XElement parent, string name)
        {
            var child = parent.Element(name);
            if (child == null)
            {
                parent.Add(child = new XElement(name));
            }
            return child;
        }

        public Dictionary<string, ConfigurationAttribute> Attributes =>
            element.Attributes().ToDictionary(a => a.Name.LocalName, a => GetAttribute(a.Name.LocalName));

        public ConfigurationAttribute GetAttribute(string name) => new ConfigurationAttribute(element, name);

        public object GetAttributeValue(string name) => GetAttribute(name).Value;

        public void SetAttributeValue(string name, object value) => GetAttribute(name).Value = value;

        public ConfigurationElement GetChildElement(string name) => new ConfigurationElement(Child(element, name));

        public ConfigurationElementCollection GetCollection() => new ConfigurationElementCollection(element.Elements("add").Select(e => new ConfigurationElement(e)));
    }

    public sealed class ConfigurationSection : ConfigurationElement
    {
        internal ConfigurationSection(XElement element) : base(element) { }
    }

    public sealed class ConfigurationElementCollection : List<ConfigurationElement>
    {
        internal ConfigurationElementCollection(IEnumerable<ConfigurationElement> elements) : base(elements) { }
    }

    public sealed class ConfigurationAttribute
    {
        private readonly XElement element;
        private readonly string name;

        internal ConfigurationAttribute(XElement element, string name)
        {
            this.element = element;
            this.name = name;
        }

        // Som i IIS sitt skjema for ASP.NET er timeout et TimeSpan, lagret i filen som hele minutter
        public object Value
        {
            get
            {
                var value = (string)element.Attribute(name);
                // In this stub every attribute other than timeout comes back as a string, and a
                // missing one as null, while the real API returns values typed by the IIS schema
                // and falls back to schema defaults.
                return name == "timeout" && value != null ? TimeSpan.FromMinutes(int.Parse(value)) : (object)value;
            }
            set => element.SetAttributeValue(name, value is TimeSpan t ? ((int)t.TotalMinutes).ToString() : value);
        }
    }
}
