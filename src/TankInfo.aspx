<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="TankInfo.aspx.cs" Inherits="TankInfo" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Tankoplysninger</title>
    <link rel="stylesheet" href="site.css" />
    <script type="text/javascript" src="site.js"></script>
    <script type="text/javascript">
        function Send(Command, context) { <%= _callbackstr %>; }
        function SaveTank() {
            var ids = ['TextBox_TankManufactor', 'DropDownList_TankCollectSettle', 'DropDownList_TankTanktype', 'TextBox_TankFormationYear', 'TextBox_TankDiameter',
                'TextBox_TankDepth', 'TextBox_TankVolume', 'TextBox_TankLng', 'TextBox_TankLat', 'TextBox_TankComments'];
            var values = [];
            for (var i = 0; i < ids.length; i++) values.push(Value(ids[i]));
            Send('GetSaveTank:' + values.join('\t'), 'save');
        }
        function CallBackHandler(result, context) { Show('div_answer', result); }
        window.onload = function () {
            var points = [{ lat: parseFloat(Value('HiddenField_SiteLat')), lng: parseFloat(Value('HiddenField_SiteLng')), html: 'Ejendom' }];
            if (Value('TextBox_TankLat').length > 0)
                points.push({ lat: parseFloat(Value('TextBox_TankLat').replace(',', '.')), lng: parseFloat(Value('TextBox_TankLng').replace(',', '.')), html: 'Tank' });
            var others = Value('HiddenField_OtherTankLngLat').split('$');
            for (var i = 1; i < others.length; i++) {
                var lngLat = others[i].split('\u00a3');
                points.push({ lat: parseFloat(lngLat[1]), lng: parseFloat(lngLat[0]), html: 'Anden tank' });
            }
            ShowMap('div_map', points);
        };
    </script>
</head>
<body>
    <form id="form1" runat="server">
    <h1>Tankoplysninger</h1>
    <div><label>Fabrikat</label><asp:TextBox ID="TextBox_TankManufactor" runat="server" /></div>
    <div><label>Tankart</label><asp:DropDownList ID="DropDownList_TankCollectSettle" runat="server" /></div>
    <div><label>Tanktype</label><asp:DropDownList ID="DropDownList_TankTanktype" runat="server" /></div>
    <div><label>Årgang</label><asp:TextBox ID="TextBox_TankFormationYear" runat="server" /></div>
    <div><label>Diameter (m)</label><asp:TextBox ID="TextBox_TankDiameter" runat="server" /></div>
    <div><label>Dybde (m)</label><asp:TextBox ID="TextBox_TankDepth" runat="server" /></div>
    <div><label>Volumen (m³)</label><asp:TextBox ID="TextBox_TankVolume" runat="server" /></div>
    <div><label>Længdegrad</label><asp:TextBox ID="TextBox_TankLng" runat="server" /></div>
    <div><label>Breddegrad</label><asp:TextBox ID="TextBox_TankLat" runat="server" /></div>
    <div><label>Bemærkning</label><asp:TextBox ID="TextBox_TankComments" runat="server" TextMode="MultiLine" Rows="3" Columns="50" /></div>
    <input type="button" id="Button_SaveTank" runat="server" value="Gem" onclick="SaveTank()" />
    <div id="div_answer"></div>
    <asp:HiddenField ID="HiddenField_SiteLat" runat="server" />
    <asp:HiddenField ID="HiddenField_SiteLng" runat="server" />
    <asp:HiddenField ID="HiddenField_OtherTankLngLat" runat="server" />
    <div id="div_map" class="map"></div>
    <p><a href="TankDetails.aspx">Tilbage</a></p>
    </form>
</body>
</html>
