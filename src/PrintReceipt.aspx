<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="PrintReceipt.aspx.cs" Inherits="PrintReceipt" %>
<!DOCTYPE html>
<html>
<head><title>Kvittering for tømning</title><link rel="stylesheet" href="site.css" /></head>
<body>
    <div id="div_printButton" runat="server" class="noPrint"><input type="button" value="Udskriv" onclick="window.print()" /></div>
    <div id="div_main" runat="server"></div>
</body>
</html>
