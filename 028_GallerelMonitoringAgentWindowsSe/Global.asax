<%@ Application Language="C#" %>
<script runat="server">
    void Application_Start(object sender, EventArgs e)
    {
        Gallerel.MonitoringAgent.WindowsServer.IISHost.Startup.ApplicationStart();
    }
</script>
