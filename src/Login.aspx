<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Login.aspx.cs" Inherits="Login" %>
<%-- Stand-in for the sign-in (see README): no password, only the choice of user. --%>
<!DOCTYPE html>
<html>
<head runat="server"><title>Log på</title><link rel="stylesheet" href="site.css" /></head>
<body>
    <form id="form1" runat="server">
    <h1>Log på</h1>
    <p>Log på som <asp:DropDownList ID="DropDownList_User" runat="server" />
    <asp:Button ID="Button_Login" runat="server" Text="Log på" OnClick="Button_Login_Click" /></p>
    </form>
</body>
</html>
