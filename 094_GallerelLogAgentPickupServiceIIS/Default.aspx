<%@ Page Language="C#" Inherits="Gallerel.LogAgent.PickupService.IISHost.Default" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Gallerel Log Agent - Pickup Service</title>
</head>
<body>
    <h1>Gallerel Log Agent - Pickup Service</h1>
    <asp:Literal ID="ltlServiceStatus" runat="server" />
</body>
</html>
