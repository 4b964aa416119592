<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="RoutePlanning.aspx.cs" Inherits="RoutePlanning" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Ruteplanlægning</title>
    <link rel="stylesheet" href="site.css" />
    <script type="text/javascript" src="site.js"></script>
    <script type="text/javascript">
        function Send(Command, context) { <%= _callbackstr %>; }
        function GetMap(route_seq_no) { Send('GetMap:' + route_seq_no, 'routes'); }
        function ShowRoutes(parts) {
            Show('div_routes', parts[0]);
            ShowMap('div_map', ParseMarkers(parts[1]));
            Show('div_addresses', parts.length > 2 ? parts[2] : '');
        }
        function SearchAddresses() {
            Send('GetAddresses:' + (Element('checkbox_free').checked ? '1' : '0') + '\t' + Value('TextBox_Address'), 'addresses');
        }
        function MoveSelected(from, to) {
            var source = Element(from), target = Element(to);
            for (var i = source.options.length - 1; i >= 0; i--)
                if (source.options[i].selected) {
                    target.options[target.options.length] = new Option(source.options[i].text, source.options[i].value);
                    source.remove(i);
                }
        }
        function SaveRoute(mode) {
            var elements = Element('select_routeElements').options, values = [mode, Value('TextBox_RouteName'), Value('DropDownList_WeekBegin'), Value('DropDownList_WeekEnd'), elements.length];
            for (var i = 0; i < elements.length; i++) values.push(elements[i].value);
            Send('GetRouteSave:' + values.join('\t'), 'save');
        }
        function DeleteRoute() { if (confirm('Slet den valgte rute?')) Send('GetRouteDelete:', 'routes'); }
        function CallBackHandler(result, context) {
            var parts = result.split('\t');
            if (context == 'districts') {
                var next = FillSelect(Element('DropDownList_District'), parts, 0);
                ShowRoutes(next < parts.length ? parts.slice(next) : ['Ingen distrikter', '0']);
            } else if (context == 'routes') {
                ShowRoutes(parts);
            } else if (context == 'save') {
                if (result.indexOf('ERROR') == 0) alert(result); else ShowRoutes(parts);
            } else if (context == 'addresses') {
                FillSelect(Element('select_search'), parts, 0);
            } else if (context == 'elements') {
                Element('TextBox_RouteName').value = parts[0];
                Element('DropDownList_WeekBegin').value = parts[1];
                Element('DropDownList_WeekEnd').value = parts[2];
                FillSelect(Element('select_routeElements'), parts, 3);
            }
        }
        window.onload = function () {
            Element('DropDownList_Firm').disabled = Element('keepFirmDisabled').innerHTML != '0';
            Send('GetDistricts:' + Value('DropDownList_Firm'), 'districts');
        };
    </script>
</head>
<body>
    <form id="form1" runat="server">
    <div id="div_image" runat="server"></div>
    <h1>Ruteplanlægning</h1>
    <div id="keepFirmDisabled" runat="server" style="display:none;">1</div>
    <div><label>Firma</label><asp:DropDownList ID="DropDownList_Firm" runat="server" Enabled="false" onchange="Send('GetDistricts:' + this.value, 'districts')" /></div>
    <div><label>Distrikt</label><asp:DropDownList ID="DropDownList_District" runat="server" onchange="Send('GetRoutes:' + this.value, 'routes')" /></div>
    <h2>Ruter (navn, uger, antal adresser)</h2>
    <div id="div_routes" runat="server" class="list"></div>
    <h2>Rutens adresser</h2>
    <div id="div_addresses" class="list"></div>
    <div id="div_map" class="map"></div>
    <h2>Rediger rute</h2>
    <div><label>Navn</label><asp:TextBox ID="TextBox_RouteName" runat="server" />
        uge <asp:DropDownList ID="DropDownList_WeekBegin" runat="server" /> til uge <asp:DropDownList ID="DropDownList_WeekEnd" runat="server" />
        <input type="button" value="Hent valgte rute" onclick="Send('GetRouteElements:', 'elements')" /></div>
    <div><label>Søg adresse</label><asp:TextBox ID="TextBox_Address" runat="server" />
        <input type="checkbox" id="checkbox_free" checked="checked" /> kun adresser uden rute
        <input type="button" value="Søg" onclick="SearchAddresses()" /></div>
    <table><tr>
        <td>Fundne adresser<br /><select id="select_search" size="10" multiple="multiple" style="width:300px;"></select></td>
        <td><input type="button" value="Tilføj &gt;" onclick="MoveSelected('select_search', 'select_routeElements')" /><br />
            <input type="button" value="&lt; Fjern" onclick="MoveSelected('select_routeElements', 'select_search')" /></td>
        <td>Rutens adresser<br /><select id="select_routeElements" size="10" multiple="multiple" style="width:300px;"></select></td>
    </tr></table>
    <input type="button" value="Opret ny rute" onclick="SaveRoute('create')" />
    <input type="button" value="Opdater valgte rute" onclick="SaveRoute('update')" />
    <input type="button" value="Slet valgte rute" onclick="DeleteRoute()" />
    <p><a href="Login.aspx">Log af</a></p>
    <div class="noPrint"><a id="div_progVers" runat="server" href="#"></a> <span id="div_connectedTo" runat="server"></span></div>
    </form>
</body>
</html>
