<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="TankDetails.aspx.cs" Inherits="TankDetails" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Tank</title>
    <link rel="stylesheet" href="site.css" />
</head>
<body>
    <form id="form1" runat="server">
    <div id="div_image" runat="server"></div>
    <p><a id="a_backLink" runat="server" href="LocalityOverview.aspx">Tilbage</a></p>
    <table>
        <tr><td class="printLabel">Tanknr.:</td><td><span id="div_tank_seq_no" runat="server"></span></td></tr>
        <tr><td class="printLabel">Tanktype:</td><td><span id="div_tank_type_name" runat="server"></span></td></tr>
        <tr><td class="printLabel">Sidst tømt:</td><td><span id="div_last_flushing_date" runat="server"></span></td></tr>
        <tr><td class="printLabel">Adresse:</td><td><span id="div_address" runat="server"></span></td></tr>
    </table>
    <div id="div_noti" runat="server">
        <a href="TankInfo.aspx">Tankoplysninger</a> | <a href="PreviousFlushings.aspx">Tidligere tømninger</a>
    </div>
    <div id="div_file" runat="server" style="display:none;">
        <a href="TankInfo.aspx">Tankoplysninger</a> | <a href="PreviousFlushings.aspx">Tidligere tømninger</a> | <a href="Pictures.aspx">Billeder</a>
    </div>
    <div class="noPrint" style="margin-top:60px;"><a id="div_progVers" runat="server" href="#"></a> <span id="div_connectedTo" runat="server"></span></div>
    </form>
</body>
</html>
