<%@ Page Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Extenssion" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title>扩展功能</title>
</head>
<body>
<form runat="server">
<div id="menu"><asp:HyperLink ID="medal" runat="server" NavigateUrl="extenssion.aspx?action=medal" Text="勋章" /></div>
<asp:PlaceHolder ID="Holder" runat="server" />
</form>
</body>
</html>
