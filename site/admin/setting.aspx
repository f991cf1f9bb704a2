<%@ Page Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Setting" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title>系统设置</title>
</head>
<body>
<form runat="server">
<div id="menu"><a href="setting.aspx?action=basis">基本设置</a> | <a href="setting.aspx?action=access">注册与访问</a> | <a href="setting.aspx?action=attach">上传与附件</a> | <a href="setting.aspx?action=style">显示设置</a> | <a href="setting.aspx?action=time">时间设置</a> | <a href="setting.aspx?action=verifier">验证码</a> | <a href="setting.aspx?action=service">邮件服务</a> | <a href="setting.aspx?action=reset">修改管理密码</a></div>
<asp:PlaceHolder ID="Holder" runat="server" />
</form>
</body>
</html>
