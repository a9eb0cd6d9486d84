<%@ Application Language="C#" %>
<%@ Import Namespace="System.Web.Routing" %>
<script runat="server">
    void Application_Start(object sender, EventArgs e)
    {
        DeviceService.EndPointHelper.AddDefaultEndPoints(RouteTable.Routes);
    }
</script>
