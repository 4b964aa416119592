<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Error.aspx.cs" Inherits="Error" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Fejl</title><link rel="stylesheet" href="site.css" /></head>
<body>
    <form id="form1" runat="server">
    <h1>Der opstod en fejl</h1>
    <div id="div_main" runat="server" style="color:red;"></div>
    <p><a href="javascript:history.back()">Tilbage</a></p>
    </form>
</body>
</html>
