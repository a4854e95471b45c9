<%@ Application Language="C#" %>
<script runat="server">
    void Application_Start(object sender, EventArgs e)
    {
        Gallerel.Agent.Azure.IISHost.Startup.ApplicationStart();
    }
</script>
