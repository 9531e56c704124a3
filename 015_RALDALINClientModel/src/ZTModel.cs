/*
 * Holds two strings, ZT and ZTName.
 */
namespace RALDALIN.Client.Model
{
    public class ZTModel
    {
        public string ZTName { get; set; }

        public string ZT { get; set; }
    }
}
