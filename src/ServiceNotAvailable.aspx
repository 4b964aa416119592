<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ServiceNotAvailable.aspx.cs" Inherits="ServiceNotAvailable" %>
<!DOCTYPE html>
<html>
<head><title>Servicen er ikke tilgængelig</title><link rel="stylesheet" href="site.css" /></head>
<body>
    <form id="form1" runat="server">
    <h1>Servicen er ikke tilgængelig i øjeblikket</h1>
    <p>Prøv venligst igen senere.</p>
    </form>
</body>
</html>
