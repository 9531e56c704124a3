/*
 * Plain data record for one background service: its display name, service key, numeric state,
 * state label and description.
 */
namespace RALDALIN.Client.Utils
{
    public class ServerList
    {
        public string ServerName { get; set; }
        public string serviceKey { get; set; }
        public int state { get; set; }
        public string stateName { get; set; }
        public string desc { get; set; }
    }
}
