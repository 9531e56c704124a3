/*
 * Event data for a finished download, carrying the path of the file that was saved.
 */
namespace RALDALIN.Client.Infrastructure
{
    public class WebBrowserDownloadCompleteEventArgs : System.EventArgs
    {
        private string _filePath;

        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        public WebBrowserDownloadCompleteEventArgs(string filePath)
        {
            _filePath = filePath;
        }
    }
}
