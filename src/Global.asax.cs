/*
 * Sets up routing at startup: the SignalR route goes first, so signalr/ paths are not caught by
 * MVC's controller/action/id pattern, which defaults to Home's Index.
 */
using System.Web.Mvc;
using System.Web.Routing;
using SayIt.Stubs;

namespace SayIt
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            RouteTable.Routes.Add(new SignalRRoute());
            RouteTable.Routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Home", action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
