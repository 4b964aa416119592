<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Report.aspx.cs" Inherits="Report" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Rapporter</title>
    <link rel="stylesheet" href="site.css" />
    <script type="text/javascript" src="site.js"></script>
    <script type="text/javascript">
        function Send(Command, context) { <%= _callbackstr %>; }
        function Report1() {
            Send('GetReport1:' + [Value('TextBox_Report1_DateBegin'), Value('TextBox_Report1_DateEnd'), Value('DropDownList_Report1_District'),
                Element('checkbox_inVain').checked ? '1' : '0'].join('\t'), 'report');
        }
        function Report2() {
            Send('GetReport2:' + [Value('TextBox_Report2_DateBegin'), Value('TextBox_Report2_DateEnd'), Value('DropDownList_Report2_District'),
                Value('DropDownList_Report2_ExecutedBy'), Value('DropDownList_Report2_TankUnit')].join('\t'), 'report');
        }
        function CallBackHandler(result, context) { Show('div_report', result); }
    </script>
</head>
<body>
    <form id="form1" runat="server">
    <div id="div_image" runat="server" class="noPrint"></div>
    <div class="noPrint">
        <h1>Rapporter</h1>
        <h2>Rapport 1: tanke der ikke er tømt i perioden</h2>
        <div>Fra <asp:TextBox ID="TextBox_Report1_DateBegin" runat="server" Width="80px" /> til <asp:TextBox ID="TextBox_Report1_DateEnd" runat="server" Width="80px" />
            Distrikt <asp:DropDownList ID="DropDownList_Report1_District" runat="server" />
            <input type="checkbox" id="checkbox_inVain" /> forgæves kørsler tæller ikke som tømning
            <input type="button" value="Vis" onclick="Report1()" /></div>
        <h2>Rapport 2: fejl fundet ved tømning</h2>
        <div>Fra <asp:TextBox ID="TextBox_Report2_DateBegin" runat="server" Width="80px" /> til <asp:TextBox ID="TextBox_Report2_DateEnd" runat="server" Width="80px" />
            Distrikt <asp:DropDownList ID="DropDownList_Report2_District" runat="server" />
            Udført af <asp:DropDownList ID="DropDownList_Report2_ExecutedBy" runat="server" />
            Tankdel <asp:DropDownList ID="DropDownList_Report2_TankUnit" runat="server" />
            <input type="button" value="Vis" onclick="Report2()" /></div>
        <p><input type="button" value="Udskriv" onclick="window.print()" /> <a href="Locality.aspx">Lokalitet</a></p>
    </div>
    <div id="div_report"></div>
    <div class="noPrint"><a id="div_progVers" runat="server" href="#"></a> <span id="div_connectedTo" runat="server"></span></div>
    </form>
</body>
</html>
