<%@ Page Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Data" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title>数据维护</title>
</head>
<body>
<form runat="server">
<div id="menu"><a href="data.aspx?action=datamove">转移主题</a> | <a href="data.aspx?action=datafix">重新统计</a> | <a href="data.aspx?action=executesql">执行 SQL</a> | <a href="data.aspx?action=removecache">清除缓存</a></div>
<asp:PlaceHolder ID="Holder" runat="server" />
</form>
</body>
</html>
