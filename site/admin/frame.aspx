<%@ Page Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Frame" %>
<%@ Register TagPrefix="admin" TagName="Header" Src="controls/header.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title>论坛管理</title>
</head>
<body>
<admin:Header ID="header" runat="server" />
<div id="menu"><a href="setting.aspx" target="main">系统设置</a> | <a href="contents.aspx" target="main">内容管理</a> | <a href="member.aspx" target="main">用户管理</a> | <a href="structure.aspx" target="main">论坛结构</a> | <a href="facies.aspx" target="main">界面风格</a> | <a href="trade.aspx" target="main">积分交易</a> | <a href="data.aspx" target="main">数据维护</a> | <a href="extenssion.aspx" target="main">扩展功能</a> | <a href="logout.aspx" target="_top">退出管理</a></div>
<iframe name="main" src="setting.aspx" style="width:100%;height:600px;border:0"></iframe>
</body>
</html>
