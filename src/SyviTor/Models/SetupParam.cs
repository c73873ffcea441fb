/*
 * One setup option held as a name/value string pair, kept in lists per InstallItem.
 */
namespace SyviTor.Models
{
    public class SetupParam
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
