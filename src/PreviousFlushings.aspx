<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="PreviousFlushings.aspx.cs" Inherits="PreviousFlushings" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Tidligere tømninger</title>
    <link rel="stylesheet" href="site.css" />
    <script type="text/javascript" src="site.js"></script>
    <script type="text/javascript">
        function Send(Command, context) { <%= _callbackstr %>; }
        function GetPreviousFlushing(collect_seq_no) { Send('GetPreviousFlushing:' + collect_seq_no, 'flushing'); }
        var fields = ['TextBox_FlushDate', 'TextBox_FlushTime', 'DropDownList_FlushCarType', 'DropDownList_FlushCollectType', 'TextBox_FlushFloatingSludge',
            'TextBox_FlushBottomSludge', 'TextBox_FlushVolume', 'TextBox_FlushVolumeFilledUp', 'DropDownList_FlushFillDegree', 'DropDownList_FlushDumpId',
            'TextBox_FlushComments', 'TextBox_FlushOrderDate', 'CheckBox_Condition',
            'DropDownList_ConditionAccessRoad', 'DropDownList_ConditionInlet', 'DropDownList_ConditionClog', 'DropDownList_ConditionTTube',
            'DropDownList_ConditionChambre', 'DropDownList_ConditionCover', 'DropDownList_ConditionImpededAccess', 'DropDownList_ConditionBottom',
            'TextBox_ConditionAccessRoadComments', 'TextBox_ConditionInletComments', 'TextBox_ConditionClogComments', 'TextBox_ConditionTTubeComments',
            'TextBox_ConditionChambreComments', 'TextBox_ConditionCoverComments', 'TextBox_ConditionImpededAccessComments', 'TextBox_ConditionBottomComments'];
        function CallBackHandler(result, context) {
            var parts = result.split('\t');
            Show('div_flushings', parts[0]);
            for (var i = 0; i < fields.length; i++) {
                if (fields[i] == 'CheckBox_Condition') Element(fields[i]).checked = parts[i + 1] == '1';
                else Element(fields[i]).value = parts[i + 1];
            }
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
    <h1>Tidligere tømninger</h1>
    <div id="div_flushings" runat="server" class="list"></div>
    <input type="button" id="Button_Print" runat="server" value="Udskriv kvittering" style="display:none;" onclick="OpenWindow('PrintReceipt.aspx?print=single')" />
    <h2>Tømning</h2>
    <div><label>Dato</label><asp:TextBox ID="TextBox_FlushDate" runat="server" /> <asp:TextBox ID="TextBox_FlushTime" runat="server" Width="50px" /></div>
    <div><label>Biltype</label><asp:DropDownList ID="DropDownList_FlushCarType" runat="server" /></div>
    <div><label>Tømningstype</label><asp:DropDownList ID="DropDownList_FlushCollectType" runat="server" /></div>
    <div><label>Flydeslam (m)</label><asp:TextBox ID="TextBox_FlushFloatingSludge" runat="server" /></div>
    <div><label>Bundslam (m)</label><asp:TextBox ID="TextBox_FlushBottomSludge" runat="server" /></div>
    <div><label>Tømt (m³)</label><asp:TextBox ID="TextBox_FlushVolume" runat="server" /></div>
    <div><label>Påfyldt (m³)</label><asp:TextBox ID="TextBox_FlushVolumeFilledUp" runat="server" /></div>
    <div><label>Fyldningsgrad</label><asp:DropDownList ID="DropDownList_FlushFillDegree" runat="server" /></div>
    <div><label>Tømt på</label><asp:DropDownList ID="DropDownList_FlushDumpId" runat="server" /></div>
    <div><label>Bemærkning</label><asp:TextBox ID="TextBox_FlushComments" runat="server" Width="400px" /></div>
    <div><label>Bestilt</label><asp:TextBox ID="TextBox_FlushOrderDate" runat="server" /></div>
    <h2>Tankens tilstand</h2>
    <div><label>Tilstand vurderet</label><asp:CheckBox ID="CheckBox_Condition" runat="server" /></div>
        <div><label>Adgangsvej</label><asp:DropDownList ID="DropDownList_ConditionAccessRoad" runat="server" /> <asp:TextBox ID="TextBox_ConditionAccessRoadComments" runat="server" Width="300px" /></div>
        <div><label>Indløb</label><asp:DropDownList ID="DropDownList_ConditionInlet" runat="server" /> <asp:TextBox ID="TextBox_ConditionInletComments" runat="server" Width="300px" /></div>
        <div><label>Udløb</label><asp:DropDownList ID="DropDownList_ConditionClog" runat="server" /> <asp:TextBox ID="TextBox_ConditionClogComments" runat="server" Width="300px" /></div>
        <div><label>T-rør</label><asp:DropDownList ID="DropDownList_ConditionTTube" runat="server" /> <asp:TextBox ID="TextBox_ConditionTTubeComments" runat="server" Width="300px" /></div>
        <div><label>Kamre</label><asp:DropDownList ID="DropDownList_ConditionChambre" runat="server" /> <asp:TextBox ID="TextBox_ConditionChambreComments" runat="server" Width="300px" /></div>
        <div><label>Dæksel</label><asp:DropDownList ID="DropDownList_ConditionCover" runat="server" /> <asp:TextBox ID="TextBox_ConditionCoverComments" runat="server" Width="300px" /></div>
        <div><label>Dæksel fritlagt</label><asp:DropDownList ID="DropDownList_ConditionImpededAccess" runat="server" /> <asp:TextBox ID="TextBox_ConditionImpededAccessComments" runat="server" Width="300px" /></div>
        <div><label>Tank</label><asp:DropDownList ID="DropDownList_ConditionBottom" runat="server" /> <asp:TextBox ID="TextBox_ConditionBottomComments" runat="server" Width="300px" /></div>
    <p><a href="TankDetails.aspx">Tilbage</a></p>
    </form>
</body>
</html>
