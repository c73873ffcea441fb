/*
 * Describes one installable version entry with an index, version, release label and setup
 * name/value pairs, and builds a display name from version and release.
 */
using System;
using System.Collections.Generic;

namespace SyviTor.Models
{
    public class InstallItem
    {
        private string _FileName;
        public InstallItem()
        {
            // Only this constructor sets the file name, so items made with the four-argument
            // constructor return null from FileName.
            _FileName = SyviTor.Util.DOWNLOADFILE;
        }
        public InstallItem(int itemIndex, string version, string release, List<SetupParam> setupParams)
        {
            this.ItemIndex = itemIndex;
            this.Version = version;
            this.Release = release;
            this.SetupParam = setupParams;
        }
        public void SetParamList(List<SetupParam> Params)
        {
            // Keeps the caller's list reference itself, so later edits to that list show through
            // GetParamList.
            this.SetupParam = Params;

        }
        public List<SetupParam> GetParamList()
        {
            return this.SetupParam;
        }
        public bool Beta { get; set; }
        public string FileName
        {
            get { return this._FileName; }
        }
        private List<SetupParam> SetupParam { get; set; }
        public int ItemIndex { get; set; }
        public string Version { get; set; }
        public string MelrefenVersion { get; set; }
        public string Release { get; set; }

        public string VisibleName
        {
            get
            {
                // Version "2.1" and Release "beta" give "Melrefen Ute 2.1 (beta)", and a null part
                // formats as empty.
                return string.Format("Melrefen Ute {0} ({1})", this.Version, this.Release);
            }
        }

    }
}
