<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ReportNewTank.aspx.cs" Inherits="ReportNewTank" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Anmeld ny tank</title>
    <link rel="stylesheet" href="site.css" />
    <script type="text/javascript" src="site.js"></script>
    <script type="text/javascript">
        function Send(Command, context) { <%= _callbackstr %>; }
        function SendReport() {
            var type = Element('DropDownList_TankTanktype');
            var values = [Value('input_name'), Element('div_contactAddress').innerText, Element('div_contactZip').innerText, Element('div_contactTown').innerText,
                Value('input_phone'), Value('input_email'), Value('input_manufactor'), type.value == 'null' ? '' : type.options[type.selectedIndex].text,
                Value('input_year'), Value('input_diameter'), Value('input_depth'), Value('input_volume'), Value('input_lng'), Value('input_lat'), Value('textarea_comments')];
            Send('GetReport:' + values.join('\t'), 'report');
        }
        function CallBackHandler(result, context) {
            Element('div_form').style.display = 'none';
            Show('div_answer', result);
        }
        window.onload = function () {
            Element('input_name').value = Value('HiddenField_SiteName');
            Element('input_lng').value = Value('HiddenField_SiteLng');
            Element('input_lat').value = Value('HiddenField_SiteLat');
            ShowMap('div_map', [{ lat: parseFloat(Value('HiddenField_SiteLat')), lng: parseFloat(Value('HiddenField_SiteLng')), html: Value('HiddenField_SiteName') }]);
        };
    </script>
</head>
<body>
    <form id="form1" runat="server">
    <div id="div_image" runat="server"></div>
    <div id="div_error" runat="server" class="error">Der er ikke valgt en ejendom. Find din adresse på <a href="Default.aspx">forsiden</a>.</div>
    <div id="div_main" runat="server">
        <h1>Anmeld en ny tank</h1>
        <asp:HiddenField ID="HiddenField_SiteName" runat="server" />
        <asp:HiddenField ID="HiddenField_SiteLng" runat="server" />
        <asp:HiddenField ID="HiddenField_SiteLat" runat="server" />
        <div id="div_form">
            <div><label>Navn</label><input type="text" id="input_name" /></div>
            <div><label>Adresse</label><span id="div_contactAddress" runat="server"></span></div>
            <div><label>Postnr. og by</label><span id="div_contactZip" runat="server"></span> <span id="div_contactTown" runat="server"></span></div>
            <div><label>Telefon</label><input type="text" id="input_phone" /></div>
            <div><label>E-mail</label><input type="text" id="input_email" /></div>
            <div><label>Fabrikat</label><input type="text" id="input_manufactor" /></div>
            <div><label>Tanktype</label><asp:DropDownList ID="DropDownList_TankTanktype" runat="server" /></div>
            <div><label>Årgang</label><input type="text" id="input_year" /></div>
            <div><label>Diameter (m)</label><input type="text" id="input_diameter" /></div>
            <div><label>Dybde (m)</label><input type="text" id="input_depth" /></div>
            <div><label>Volumen (m³)</label><input type="text" id="input_volume" /></div>
            <div><label>Længdegrad</label><input type="text" id="input_lng" /></div>
            <div><label>Breddegrad</label><input type="text" id="input_lat" /></div>
            <div><label>Bemærkning</label><textarea id="textarea_comments" rows="4" cols="50"></textarea></div>
            <input type="button" value="Send anmeldelse" onclick="SendReport()" />
        </div>
        <div id="div_answer"></div>
        <div id="div_map" class="map"></div>
        <p><a href="Default.aspx">Tilbage</a></p>
    </div>
    <div class="noPrint"><a id="div_progVers" runat="server" href="#"></a> <span id="div_connectedTo" runat="server"></span></div>
    </form>
</body>
</html>
