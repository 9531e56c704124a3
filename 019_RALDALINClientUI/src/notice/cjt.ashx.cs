/*
 * Answers every request with the fixed plain-text "Hello World"; IsReusable returns false, so
 * ASP.NET does not reuse an instance across requests.
 */
namespace RALDALIN.Client.UI.notice
{
    using System.Web;
    using System.Web.SessionState;

    public class cjt : IHttpHandler
    {
        
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            context.Response.Write("Hello World");
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
