<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="_Default.cs" Inherits="_Default" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Tømning af bundfældningstanke</title>
    <link rel="stylesheet" href="site.css" />
    <script type="text/javascript" src="site.js"></script>
    <script type="text/javascript">
        function Send(Command, context) { <%= _callbackstr %>; }
        var searchTimer = null;
        function Search() {
            clearTimeout(searchTimer);
            searchTimer = setTimeout(function () { Send('GetAddresses:' + Value('TextBox_Address'), 'addresses'); }, 300);
        }
        function CallBackHandler(result, context) {
            var parts = result.split('\t');
            if (context == 'addresses') {
                FillSelect(Element('SelectAddress'), parts, 0);
                return;
            }
            Show('div_tanks', parts[0]);
            Show('div_weeks', parts[1]);
            ShowMap('div_map', ParseMarkers(parts[2]));
            Show('div_firm', parts.slice(3).join('<br />'));
            Element('div_site').style.display = 'block';
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
    <div id="div_error" runat="server" class="error"></div>
    <div id="div_main" runat="server">
        <h1>Tømning af bundfældningstanke</h1>
        <div>Skriv din adresse:
            <asp:TextBox ID="TextBox_Address" runat="server" Width="300px" onkeyup="Search()" autocomplete="off" />
        </div>
        <select id="SelectAddress" runat="server" size="6" style="width:400px;" onchange="Send('GetTank:' + this.value, 'tank')"></select>
        <div id="div_site" style="display:none;">
            <h2>Tanke (nr., type, sidst tømt)</h2>
            <div id="div_tanks" class="list"></div>
            <h2>Tømmes i</h2>
            <div id="div_weeks" class="list"></div>
            <h2>Tømmes af</h2>
            <div id="div_firm"></div>
            <h2>Kort</h2>
            <div id="div_map" class="map"></div>
            <p>
                <a href="Message.aspx">Send besked / tilmeld kvitteringsmail</a> |
                <a href="ReportNewTank.aspx">Anmeld en ny tank</a> |
                <a href="javascript:OpenWindow('PrintReceipt.aspx?print=all')">Udskriv dagens kvitteringer</a>
            </p>
        </div>
        <div id="div_connectedTo" runat="server"></div>
    </div>
    </form>
</body>
</html>
