<%@ Application Language="C#" %>
<script runat="server">
    void Application_Start(object sender, EventArgs e)
    {
        System.Web.Http.GlobalConfiguration.Configure(Gallerel.UpdateClient.WebApiConfig.Register);
        Gallerel.UpdateClient.FilterConfig.RegisterGlobalFilters(System.Web.Mvc.GlobalFilters.Filters);
        Gallerel.UpdateClient.RouteConfig.RegisterRoutes(System.Web.Routing.RouteTable.Routes);
        new Gallerel.UpdateClient.SignalR.BackgroundServerTimeTimer();
    }
</script>
