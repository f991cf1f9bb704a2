<%@ Page Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Member" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title>用户管理</title>
<script type="text/javascript" src="calendar.js"></script>
</head>
<body>
<form runat="server">
<div id="menu"><asp:HyperLink ID="search" runat="server" NavigateUrl="member.aspx?action=search" Text="搜索用户" /> | <asp:HyperLink ID="deleted" runat="server" NavigateUrl="member.aspx?action=deleted" Text="已删除用户" /> | <asp:HyperLink ID="combine" runat="server" NavigateUrl="member.aspx?action=combine" Text="合并用户" /> | <asp:HyperLink ID="rename" runat="server" NavigateUrl="member.aspx?action=rename" Text="用户改名" /> | <asp:HyperLink ID="groups" runat="server" NavigateUrl="member.aspx?action=groups" Text="用户组" /> | <asp:HyperLink ID="cutline" runat="server" NavigateUrl="member.aspx?action=cutline" Text="用户组头衔" /> | <asp:HyperLink ID="level" runat="server" NavigateUrl="member.aspx?action=level" Text="等级" /> | <asp:HyperLink ID="managers" runat="server" NavigateUrl="member.aspx?action=managers" Text="超级版主" /> | <asp:HyperLink ID="medal" runat="server" NavigateUrl="member.aspx?action=medal" Text="勋章" /> | <asp:HyperLink ID="conferred" runat="server" NavigateUrl="member.aspx?action=conferred" Text="已授勋章" /></div>
<asp:PlaceHolder ID="Holder" runat="server" />
</form>
</body>
</html>
