<%@ Application Language="C#" %>
<script runat="server">
    void Application_Start(object sender, EventArgs e)
    {
        Gallerel.MonitoringAgent.MessageQueue.IISHost.Startup.ApplicationStart();
    }
</script>
