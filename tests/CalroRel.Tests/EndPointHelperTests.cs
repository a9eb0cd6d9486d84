/*
 * Checks the routes that EndPointHelper.AddDefaultEndPoints registers, using hand-made
 * HttpContextBase and HttpRequestBase subclasses so that routing can run without a web server.
 * Route builds a fresh RouteCollection for each call and matches one app-relative path against it.
 * One test follows a matched route through its handler into a real HttpContext and checks the
 * response status. The other test checks that a path outside the pattern gives no route.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Routing;
using DeviceService;
using Xunit;

namespace CalroRel.Tests
{
    public class EndPointHelperTests
    {
        // Under Mono, the first HttpContext replaces the process's configuration system with the web one,
        // which has no App.config settings: let CustomSync.Utils.SyncLog read EnableSyncLog before that.
        public EndPointHelperTests()
        {
            // RunClassConstructor runs a static constructor at most once per AppDomain, so calling
            // it again for each test instance does nothing more.
            RuntimeHelpers.RunClassConstructor(typeof(CustomSync.Utils.SyncLog).TypeHandle);
        }

        /// <summary>
        /// Route matching reads AppRelativeCurrentExecutionFilePath together with PathInfo. Because
        /// PathInfo is empty, the whole given path is matched against the route patterns.
        /// </summary>
        class Request : HttpRequestBase
        {
            readonly string path;

            public Request(string path) { this.path = path; }

            public override string AppRelativeCurrentExecutionFilePath { get { return path; } }
            public override string PathInfo { get { return ""; } }
        }

        class Context : HttpContextBase
        {
            readonly HttpRequestBase request;

            public Context(string path) { request = new Request(path); }

            public override HttpRequestBase Request { get { return request; } }
        }

        /// <summary>
        /// GetRouteData returns null when no registered route matches, and
        /// PathOutsideThePatternMatchesNoRoute relies on that.
        /// </summary>
        static RouteData Route(string path)
        {
            var routes = new RouteCollection();
            EndPointHelper.AddDefaultEndPoints(routes);
            return routes.GetRouteData(new Context(path));
        }

        [Fact]
        public void DeviceRouteAnswersSolutionNotFound()
        {
            RouteData route = Route("~/acme/device/sync");
            Assert.Equal("acme", route.Values["name"]);

            // The handler comes from the abstract test context, but ProcessRequest needs a
            // concrete HttpContext. The next line builds one whose response writes to a
            // StringWriter.
            IHttpHandler handler = route.RouteHandler.GetHttpHandler(new RequestContext(new Context("~/acme/device/sync"), route));
            var context = new HttpContext(new HttpRequest("", "http://localhost/acme/device/sync", ""), new HttpResponse(new StringWriter()));
            handler.ProcessRequest(context);

            // For the name "acme", the test expects status 501 with the description "Solution not
            // found".
            Assert.Equal(501, context.Response.StatusCode);
            Assert.Equal("Solution not found", context.Response.StatusDescription);
        }

        [Fact]
        public void PathOutsideThePatternMatchesNoRoute()
        {
            // Only the "device" segment differs from the matching path, so the pattern is expected
            // to fix that segment literally.
            Assert.Null(Route("~/acme/admin/sync"));
        }
    }
}
