<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="UploadControlForAspNetTestApp._Default" %>
<%@ Register Assembly="GalriTor.UltimateUploader" Namespace="GalriTor.UltimateUploader" TagPrefix="cc1" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Upload control test</title>
    <script type="text/javascript" src="Scripts/jquery.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <cc1:UltimateUploader ID="UltimateUploader1" runat="server" Height="200px" Width="400px" />
        <cc1:UltimateUploader ID="UltimateUploader2" runat="server" Height="200px" Width="400px" />
    </form>
</body>
</html>
