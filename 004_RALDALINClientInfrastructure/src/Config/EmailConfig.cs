/*
 * Holds one email address string behind a plain get/set property.
 */
namespace RALDALIN.Client.Infrastructure.Config
{
    public class EmailConfig
    {
        private string _email;
        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }
    }
}
