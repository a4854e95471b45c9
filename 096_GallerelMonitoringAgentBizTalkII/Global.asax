<%@ Application Language="C#" %>
<script runat="server">
    void Application_Start(object sender, EventArgs e)
    {
        Gallerel.MonitoringAgent.BizTalk.IISHosting.Startup.ApplicationStart();
    }
</script>
