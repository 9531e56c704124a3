/*
 * Abstract IHttpHandler base class. ProcessRequest calls the subclass's Load and writes the
 * message of an API.ApiException as text/plain; other exceptions pass through. ResponseMsg and
 * ResponseSuccess write to HttpContext.Current. IsReusable is false, so an instance is not shared
 * between requests.
 */
using System.Web;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.UI.notice
{
    public abstract class HHApiBase : IHttpHandler
    {
        public bool IsReusable => false;


        public void ProcessRequest(HttpContext context)
        {
            try
            {
                Load();
            }
            catch (API.ApiException ex)
            {
                ResponseMsg(ex.Message);
            }
        }

        public abstract void Load();

        protected void ResponseMsg(string msg)
        {
            HttpContext.Current.Response.ContentType = "text/plain";
            HttpContext.Current.Response.Write(msg);
        }

        protected void ResponseSuccess()
        {
            HttpContext.Current.Response.ContentType = "text/plain";
            HttpContext.Current.Response.Write("success");
        }
    }
}
