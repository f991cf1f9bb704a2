<%@ Page Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Facies" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title>界面风格</title>
</head>
<body>
<form runat="server">
<div id="menu"><asp:HyperLink ID="template" runat="server" NavigateUrl="facies.aspx?action=template" Text="模板" /></div>
<asp:PlaceHolder ID="Holder" runat="server" />
</form>
</body>
</html>
