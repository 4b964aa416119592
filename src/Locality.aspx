<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Locality.aspx.cs" Inherits="Locality" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Lokalitet</title>
    <link rel="stylesheet" href="site.css" />
    <script type="text/javascript" src="site.js"></script>
    <script type="text/javascript">
        function Send(Command, context) { <%= _callbackstr %>; }
        var searchTimer = null;
        function Search() {
            clearTimeout(searchTimer);
            searchTimer = setTimeout(function () { Send('GetAddresses:' + Value('TextBox_Address'), 'addresses'); }, 300);
        }
        function SaveContactInfo() {
            var values = [Value('TextBox_ContactPhone'), Value('TextBox_ContactEmail'), Element('CheckBox_ContactEmailReceipt').checked ? '1' : '0',
                Value('DropDownList_ContactHouseType'), Value('TextBox_ContactSpecialConditions')];
            Send('GetSaveContactInfo:' + values.join('\t'), 'contact');
        }
        function SaveNote() { Send('GetSaveNote:' + Value('DropDownList_NoteType') + '\t' + Value('TextBox_Note'), 'note'); }
        function Transfer(tank_seq_no) {
            Element('HiddenField_tank_seq_no').value = tank_seq_no;
            Element('Button_Select').click();
        }
        function CallBackHandler(result, context) {
            var parts = result.split('\t');
            if (context == 'addresses') {
                FillSelect(Element('SelectAddress'), parts, 0);
            } else if (context == 'address') {
                if (result.length == 0) return;
                var ids = ['TextBox_Address', 'TextBox_ContactName', 'TextBox_ContactAddress', 'TextBox_ContactTown', 'TextBox_ContactPhone', 'TextBox_ContactEmail'];
                for (var i = 0; i < ids.length; i++) Element(ids[i]).value = parts[i];
                Element('CheckBox_ContactEmailReceipt').checked = parts[6] == '1';
                Element('DropDownList_ContactHouseType').value = parts[7];
                Element('TextBox_ContactSpecialConditions').value = parts[8];
                Show('div_tank', parts[9]);
                Show('div_route', parts[10]);
                Show('div_note', parts[11]);
                Element('div_site').style.display = 'block';
            } else if (context == 'contact') {
                alert(result);
            } else if (context == 'note') {
                Element('TextBox_Note').value = '';
                Show('div_note', result);
            }
        }
        window.onload = function () { Send('GetOnLoad:', 'address'); };
    </script>
</head>
<body>
    <form id="form1" runat="server">
    <div id="div_image" runat="server"></div>
    <h1>Lokalitet</h1>
    <div><span id="div_searchText" runat="server">Søg adresse:</span>
        <span id="div_searchAddress" runat="server"><asp:TextBox ID="TextBox_Address" runat="server" Width="300px" onkeyup="Search()" autocomplete="off" /></span></div>
    <select id="SelectAddress" runat="server" size="6" style="width:400px;" onchange="Send('GetSpecificAddress:' + this.value, 'address')"></select>
    <div id="div_site" style="display:none;">
        <h2>Kontaktoplysninger</h2>
        <div><label>Navn</label><asp:TextBox ID="TextBox_ContactName" runat="server" ReadOnly="true" CssClass="textBoxReadOnly" /></div>
        <div><label>Adresse</label><asp:TextBox ID="TextBox_ContactAddress" runat="server" ReadOnly="true" CssClass="textBoxReadOnly" /></div>
        <div><label>Postnr. og by</label><asp:TextBox ID="TextBox_ContactTown" runat="server" ReadOnly="true" CssClass="textBoxReadOnly" /></div>
        <div><label>Telefon</label><asp:TextBox ID="TextBox_ContactPhone" runat="server" /></div>
        <div><label>E-mail</label><asp:TextBox ID="TextBox_ContactEmail" runat="server" /></div>
        <div><label>Kvitteringsmail</label><input type="checkbox" id="CheckBox_ContactEmailReceipt" /></div>
        <div><label>Anvendelse</label><asp:DropDownList ID="DropDownList_ContactHouseType" runat="server" /></div>
        <div><label>Særlige forhold</label><asp:TextBox ID="TextBox_ContactSpecialConditions" runat="server" TextMode="MultiLine" Rows="3" Columns="50" /></div>
        <input type="button" id="Button_SaveContactInfo" runat="server" value="Gem kontaktoplysninger" onclick="SaveContactInfo()" />
        <h2>Tanke (nr., type, volumen, sidst tømt)</h2>
        <div id="div_tank" runat="server" class="list"></div>
        <asp:Button ID="Button_NewTank" runat="server" Text="Opret ny tank" OnClick="Button_NewTank_Click" />
        <h2>Ruter</h2>
        <div id="div_route" runat="server" class="list"></div>
        <h2>Noter</h2>
        <div><asp:DropDownList ID="DropDownList_NoteType" runat="server" /> <asp:TextBox ID="TextBox_Note" runat="server" Width="400px" />
            <input type="button" id="Button_CreateNote" runat="server" value="Tilføj note" onclick="SaveNote()" /></div>
        <div id="div_note" runat="server" class="list"></div>
    </div>
    <asp:HiddenField ID="HiddenField_tank_seq_no" runat="server" />
    <asp:Button ID="Button_Select" runat="server" OnClick="Button_Select_Click" style="display:none;" />
    <p><a href="Report.aspx">Rapporter</a> | <a href="RoutePlanning.aspx">Ruteplanlægning</a> | <a href="Login.aspx">Log af</a></p>
    <div class="noPrint"><a id="div_progVers" runat="server" href="#"></a> <span id="div_connectedTo" runat="server"></span></div>
    </form>
</body>
</html>
