<%@ Application Language="C#" %>
<script runat="server">
    void Application_Start(object sender, EventArgs e)
    {
        Gallerel.LogAgent.PickupService.IISHost.Startup.ApplicationStart();
    }
</script>
