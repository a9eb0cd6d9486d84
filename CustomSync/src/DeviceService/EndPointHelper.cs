/*
 * Registers a route for paths shaped "{name}/device/{method}" that answers each matching request
 * with HTTP 501 "Solution not found". Each request gets a new handler holding the route's name
 * segment, which is used only to log an exception raised while setting the status.
 */
using System;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.ServiceModel.Description;
using System.Data.Sql;
using System.Data.SqlClient;
using Microsoft.Synchronization;
using Microsoft.Synchronization.Data;
using Microsoft.Synchronization.Data.SqlServer;
using CustomSync.Utils;
using System.Web.Routing;

namespace DeviceService
{
    public static class EndPointHelper
    {
        public static void AddDefaultEndPoints(RouteCollection routes)
        {
            // Both segments are placeholders, so a path like "abc/device/sync" matches with name
            // "abc".
            routes.Add(new Route("{name}/device/{method}", new SolutionNotFoundHandler()));
        }

        class SolutionNotFoundHandler : IRouteHandler
        {
            public IHttpHandler GetHttpHandler(RequestContext requestContext)
            {
                // The "name" value always exists here because the route pattern requires that
                // segment.
                return new HttpHandler(requestContext.RouteData.Values["name"].ToString());
            }

            class HttpHandler : IHttpHandler
            {
                private string _solution;

                public HttpHandler(string solution)
                {
                    _solution = solution;
                }

                public bool IsReusable
                {
                    // Reuse is harmless because the only state is the name, set once in the
                    // constructor.
                    get { return true; }
                }

                public void ProcessRequest(HttpContext context)
                {
                    try
                    {
                        context.Response.StatusCode = 501;
                        context.Response.StatusDescription = "Solution not found";
                    }
                    catch (Exception ex)
                    {
                        // The error is logged under the solution name and then rethrown, so the
                        // request still fails.
                        Common.Solution.LogException(_solution, "device", ex);
                        throw;
                    }
                }
            }
        }
    }
}
