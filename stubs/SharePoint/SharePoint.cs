// Stands in for SharePoint Server 2010 (Microsoft.SharePoint): the site, web and user of the current request.
// Sign-in is not rebuilt: the signed-in user's login is the appSettings entry "SPCurrentUser" of the site's web.config.
using System;
using System.Web.Configuration;
using System.Web;
using System.Web.UI;

namespace Microsoft.SharePoint
{
    public class SPContext
    {
        public static SPContext Current
        {
            get { return new SPContext(); }
        }

        // The site's URL: scheme, host and port of the request and the application's path.
        public SPWeb Web
        {
            get
            {
                HttpRequest request = HttpContext.Current.Request;
                return new SPWeb(request.Url.GetLeftPart(UriPartial.Authority) + request.ApplicationPath);
            }
        }

        public SPSite Site
        {
            get { return new SPSite(Web.Url); }
        }
    }

    public class SPSite : IDisposable
    {
        public SPSite(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }

        public SPWeb OpenWeb()
        {
            return new SPWeb(Url);
        }

        public void Dispose()
        {
        }
    }

    public class SPWeb : IDisposable
    {
        internal SPWeb(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }

        public SPUser CurrentUser
        {
            get { return new SPUser { LoginName = WebConfigurationManager.AppSettings["SPCurrentUser"] }; }
        }

        public void Dispose()
        {
        }
    }

    public class SPUser
    {
        public string LoginName { get; internal set; }
    }

    public class SPServiceContext
    {
        public static SPServiceContext GetContext(SPSite site)
        {
            return new SPServiceContext();
        }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    public class LayoutsPageBase : Page
    {
        protected virtual bool AllowAnonymousAccess
        {
            get { return false; }
        }
    }
}

// Namespaces the code names in its using lines but calls nothing of.
namespace Microsoft.SharePoint.Utilities { internal class Placeholder { } }
namespace Microsoft.SharePoint.WebPartPages { internal class Placeholder { } }
namespace Microsoft.SharePoint.Administration { internal class Placeholder { } }
namespace Microsoft.Office.Server.Search { internal class Placeholder { } }
