<%@ Page Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Contents" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title>内容管理</title>
</head>
<body>
<form runat="server">
<div id="menu"><a href="contents.aspx?action=links">友情链接</a> | <a href="contents.aspx?action=advertise">广告</a> | <a href="contents.aspx?action=bulletins">论坛公告</a> | <a href="contents.aspx?action=banned">禁止 IP</a> | <a href="contents.aspx?action=access">清理短消息</a> | <a href="contents.aspx?action=deletedtopics">主题回收站</a> | <a href="contents.aspx?action=deletedreplies">回复回收站</a></div>
<asp:PlaceHolder ID="Holder" runat="server" />
</form>
</body>
</html>
