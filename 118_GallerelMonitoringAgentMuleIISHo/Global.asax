<%@ Application Language="C#" %>
<script runat="server">
    void Application_Start(object sender, EventArgs e)
    {
        Gallerel.MonitoringAgent.Mule.IISHost.Startup.ApplicationStart();
    }
</script>
