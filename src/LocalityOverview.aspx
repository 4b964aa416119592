<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="LocalityOverview.aspx.cs" Inherits="LocalityOverview" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Oversigt</title><link rel="stylesheet" href="site.css" /></head>
<body>
    <form id="form1" runat="server">
    <h1>Tømning af bundfældningstanke</h1>
    <p><label>Tank</label> <asp:DropDownList ID="DropDownList_Tank" runat="server" />
    <asp:Button ID="Button_Select" runat="server" Text="Vis tank" OnClick="Button_Select_Click" /></p>
    <p><label>Lokalitet</label> <asp:DropDownList ID="DropDownList_Site" runat="server" />
    <asp:Button ID="Button_NewTank" runat="server" Text="Opret ny tank" OnClick="Button_NewTank_Click" /></p>
    <p><a href="RoutePlanning.aspx">Ruteplanlægning</a></p>
    <p><a href="Login.aspx">Log på som en anden</a></p>
    </form>
</body>
</html>
