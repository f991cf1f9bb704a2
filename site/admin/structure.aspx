<%@ Page Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Structure" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title>论坛结构</title>
</head>
<body>
<form runat="server">
<div id="menu"><asp:HyperLink ID="category" runat="server" NavigateUrl="structure.aspx?action=category" Text="分类" /> | <asp:HyperLink ID="board" runat="server" NavigateUrl="structure.aspx?action=board" Text="版面" /> | <asp:HyperLink ID="subject" runat="server" NavigateUrl="structure.aspx?action=subject" Text="主题分类" /></div>
<asp:PlaceHolder ID="Holder" runat="server" />
</form>
</body>
</html>
