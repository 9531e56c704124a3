/*
 * Holds one drop-down option: stored key, shown label, and explanation text.
 */
namespace RALDALIN.Client.UI.Utils
{
    public class DropDownBoxData
    {
        public string Key { get; set; }

        public string Value { get; set; }

        public string Descript { get; set; }
    }
}
