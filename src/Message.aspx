<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Message.aspx.cs" Inherits="Message" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Besked</title>
    <link rel="stylesheet" href="site.css" />
    <script type="text/javascript" src="site.js"></script>
    <script type="text/javascript">
        function Send(Command, context) { <%= _callbackstr %>; }
        function SendMessage() {
            var values = [Value('input_name'), Element('div_contactAddress').innerText, Element('div_contactZip').innerText, Element('div_contactTown').innerText,
                Value('input_phone'), Value('input_email'), Value('select_receipt'), Value('textarea_message')];
            Send('GetReport:' + values.join('\t'), 'report');
        }
        function CallBackHandler(result, context) {
            Element('div_form').style.display = 'none';
            Show('div_answer', result);
        }
        window.onload = function () { Element('input_name').value = Value('HiddenField_SiteName'); };
    </script>
</head>
<body>
    <form id="form1" runat="server">
    <div id="div_image" runat="server"></div>
    <div id="div_error" runat="server" class="error">Der er ikke valgt en ejendom. Find din adresse på <a href="Default.aspx">forsiden</a>.</div>
    <div id="div_main" runat="server">
        <h1>Send besked til kommunen</h1>
        <asp:HiddenField ID="HiddenField_SiteName" runat="server" />
        <div id="div_form">
            <div><label>Navn</label><input type="text" id="input_name" /></div>
            <div><label>Adresse</label><span id="div_contactAddress" runat="server"></span></div>
            <div><label>Postnr. og by</label><span id="div_contactZip" runat="server"></span> <span id="div_contactTown" runat="server"></span></div>
            <div><label>Telefon</label><input type="text" id="input_phone" /></div>
            <div><label>E-mail</label><input type="text" id="input_email" /></div>
            <div><label>Kvitteringsmail</label><select id="select_receipt">
                <option value="null">Uændret</option><option value="1">Tilmeld</option><option value="0">Frameld</option></select></div>
            <div><label>Besked</label><textarea id="textarea_message" rows="5" cols="50"></textarea></div>
            <input type="button" value="Send" onclick="SendMessage()" />
        </div>
        <div id="div_answer"></div>
        <p><a href="Default.aspx">Tilbage</a></p>
    </div>
    <div class="noPrint"><a id="div_progVers" runat="server" href="#"></a> <span id="div_connectedTo" runat="server"></span></div>
    </form>
</body>
</html>
