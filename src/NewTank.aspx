<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="NewTank.aspx.cs" Inherits="NewTank" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Ny tank</title>
    <link rel="stylesheet" href="site.css" />
    <script type="text/javascript" src="site.js"></script>
    <script type="text/javascript">
        function Send(Command, context) { <%= _callbackstr %>; }
        function SaveNewTank() {
            var values = [Value('input_manufactor'), Value('DropDownList_TankCollectSettle'), Value('DropDownList_TankTanktype'), Value('input_year'),
                Value('input_diameter'), Value('input_depth'), Value('input_volume'), Value('input_lng'), Value('input_lat'), Value('input_totalVolume')];
            Send('GetSaveNewTank:' + values.join('\t'), 'save');
        }
        function CallBackHandler(result, context) {
            Element('div_form').style.display = 'none';
            Show('div_answer', result);
        }
        window.onload = function () {
            Element('input_lng').value = Value('HiddenField_SiteLng');
            Element('input_lat').value = Value('HiddenField_SiteLat');
            ShowMap('div_map', [{ lat: parseFloat(Value('HiddenField_SiteLat')), lng: parseFloat(Value('HiddenField_SiteLng')), html: Element('div_address').innerText }]);
        };
    </script>
</head>
<body>
    <form id="form1" runat="server">
    <div id="div_image" runat="server"></div>
    <h1>Opret ny tank</h1>
    <div><span id="div_searchText" runat="server">Adresse:</span>
        <span id="div_searchAddress" runat="server"><asp:TextBox ID="TextBox_Address" runat="server" Width="300px" /></span></div>
    <div><label>Navn</label><span id="div_name" runat="server"></span></div>
    <div><label>Adresse</label><span id="div_address" runat="server"></span></div>
    <div><label>Postnr. og by</label><span id="div_zip" runat="server"></span> <span id="div_town" runat="server"></span></div>
    <asp:HiddenField ID="HiddenField_SiteLng" runat="server" />
    <asp:HiddenField ID="HiddenField_SiteLat" runat="server" />
    <div id="div_form">
        <div><label>Fabrikat</label><input type="text" id="input_manufactor" /></div>
        <div><label>Tankart</label><asp:DropDownList ID="DropDownList_TankCollectSettle" runat="server" /></div>
        <div><label>Tanktype</label><asp:DropDownList ID="DropDownList_TankTanktype" runat="server" /></div>
        <div><label>Årgang</label><input type="text" id="input_year" /></div>
        <div><label>Diameter (m)</label><input type="text" id="input_diameter" /></div>
        <div><label>Dybde (m)</label><input type="text" id="input_depth" /></div>
        <div><label>Volumen (m³)</label><input type="text" id="input_volume" /></div>
        <div><label>Længdegrad</label><input type="text" id="input_lng" /></div>
        <div><label>Breddegrad</label><input type="text" id="input_lat" /></div>
        <div><label>Samlet volumen (m³)</label><input type="text" id="input_totalVolume" /></div>
        <input type="button" value="Opret tank" onclick="SaveNewTank()" />
    </div>
    <div id="div_answer"></div>
    <div id="div_map" class="map"></div>
    <div class="noPrint"><a id="div_progVers" runat="server" href="#"></a> <span id="div_connectedTo" runat="server"></span></div>
    </form>
</body>
</html>
