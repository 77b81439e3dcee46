// Stand-in for SignalR's System.Web/OWIN host, which NuGet doesn't serve here: hands each
// request on signalr/{*operation} to the real SignalR server, as the OWIN host would.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Routing;
using System.Web.Security;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hosting;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.AspNet.SignalR.Infrastructure;

namespace SayIt.Stubs
{
    // For incoming requests only: MVC builds no links on it.
    public class SignalRRoute : Route
    {
        public SignalRRoute() : base("signalr/{*operation}", new SignalRHost())
        {
        }

        public override VirtualPathData GetVirtualPath(RequestContext requestContext, RouteValueDictionary values)
        {
            return null;
        }
    }

    // The hub reads who is signed in from the session.
    public class SignalRHost : HttpTaskAsyncHandler, IRouteHandler, System.Web.SessionState.IReadOnlySessionState
    {
        static SignalRHost()
        {
            // Negotiate protects the connection token with this service.
            GlobalHost.DependencyResolver.Register(typeof(IProtectedData), () => new MachineKeyProtectedData());
        }

        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            return new SignalRHost();
        }

        public override async Task ProcessRequestAsync(HttpContext context)
        {
            context.Response.BufferOutput = false;
            // SignalR notices a lost client by this token.
            using (var cancel = new CancellationTokenSource())
            using (new Timer(state => { if (!context.Response.IsClientConnected) cancel.Cancel(); }, null, 5000, 5000))
            {
                var host = new HostContext(new Request(context.Request, context.User), new Response(context.Response, cancel.Token));
                var dispatcher = new HubDispatcher(new HubConfiguration());
                dispatcher.Initialize(GlobalHost.DependencyResolver);
                // As the OWIN host: this reads the request's hubs.
                if (!dispatcher.Authorize(host.Request))
                {
                    // Every failed authorization gets 403 here, while SignalR's OWIN middleware
                    // answers 401 instead when the request's user is not authenticated.
                    context.Response.StatusCode = 403;
                    return;
                }
                await dispatcher.ProcessRequest(host);
            }
        }

        private class MachineKeyProtectedData : IProtectedData
        {
            public string Protect(string data, string purpose)
            {
                return Convert.ToBase64String(MachineKey.Protect(Encoding.UTF8.GetBytes(data), purpose));
            }

            public string Unprotect(string protectedValue, string purpose)
            {
                return Encoding.UTF8.GetString(MachineKey.Unprotect(Convert.FromBase64String(protectedValue), purpose));
            }
        }

        private class NameValues : INameValueCollection
        {
            private readonly NameValueCollection values;

            public NameValues(NameValueCollection values)
            {
                this.values = values;
            }

            public string this[string key] { get { return values[key]; } }

            public string Get(string key)
            {
                return values.Get(key);
            }

            public IEnumerable<string> GetValues(string key)
            {
                return values.GetValues(key);
            }

            public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
            {
                return values.AllKeys.Select(key => new KeyValuePair<string, string>(key, values[key])).GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        private class Request : IRequest
        {
            private readonly HttpRequest request;

            public Request(HttpRequest request, IPrincipal user)
            {
                this.request = request;
                User = user;
                // Starts empty, whereas SignalR's OWIN host passes the request's OWIN environment,
                // so code reading OWIN keys from it finds none here.
                Environment = new Dictionary<string, object>();
            }

            public Uri Url { get { return request.Url; } }
            public string LocalPath { get { return request.Path; } }
            public INameValueCollection QueryString { get { return new NameValues(request.QueryString); } }
            public INameValueCollection Headers { get { return new NameValues(request.Headers); } }
            public IPrincipal User { get; private set; }
            public IDictionary<string, object> Environment { get; private set; }

            public IDictionary<string, Cookie> Cookies
            {
                get
                {
                    return request.Cookies.AllKeys.Distinct().ToDictionary(name => name, name => new Cookie(name, request.Cookies[name].Value));
                }
            }

            // Whatever its Content-Type, as the OWIN host (the .NET client sends none).
            public async Task<INameValueCollection> ReadForm()
            {
                using (var reader = new StreamReader(request.InputStream))
                {
                    return new NameValues(HttpUtility.ParseQueryString(await reader.ReadToEndAsync()));
                }
            }
        }

        private class Response : IResponse
        {
            private readonly HttpResponse response;

            public Response(HttpResponse response, CancellationToken cancellationToken)
            {
                this.response = response;
                CancellationToken = cancellationToken;
            }

            public CancellationToken CancellationToken { get; private set; }

            public int StatusCode
            {
                get { return response.StatusCode; }
                set { response.StatusCode = value; }
            }

            public string ContentType
            {
                get { return response.ContentType; }
                set { response.ContentType = value; }
            }

            public void Write(ArraySegment<byte> data)
            {
                response.OutputStream.Write(data.Array, data.Offset, data.Count);
            }

            public Task Flush()
            {
                response.Flush();
                return Task.FromResult(0);
            }
        }
    }
}
