<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Pictures.aspx.cs" Inherits="Pictures" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Billeder</title>
    <link rel="stylesheet" href="site.css" />
    <script type="text/javascript" src="site.js"></script>
    <script type="text/javascript">
        function DownloadFile(pic_seq_no, file_name) {
            Element('HiddenField_pic_seq_no').value = pic_seq_no;
            Element('HiddenField_file_name').value = file_name;
            Element('Button_DownloadFile').click();
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
    <h1>Billeder af tanken</h1>
    <div id="div_error" runat="server" class="error"></div>
    <div id="div_default" runat="server">
        <h2>Billeder (dato, navn, bemærkning)</h2>
        <div id="div_files" runat="server" class="list"></div>
        <h2>Upload billede</h2>
        <div><label>Fil</label><asp:FileUpload ID="Fileupload_Picture" runat="server" /></div>
        <div><label>Bemærkning</label><asp:TextBox ID="TextBox_Comment" runat="server" Width="400px" /></div>
        <asp:Button ID="Button_Upload" runat="server" Text="Upload" OnClick="Button_Upload_Click" />
        <asp:HiddenField ID="HiddenField_pic_seq_no" runat="server" />
        <asp:HiddenField ID="HiddenField_file_name" runat="server" />
        <asp:Button ID="Button_DownloadFile" runat="server" OnClick="Button_DownloadFile_Click" style="display:none;" />
    </div>
    <p><a href="TankDetails.aspx">Tilbage</a></p>
    </form>
</body>
</html>
