<%@ Page Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Prompt" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<%= AutoJump %>
<title><%= PromptTitle %></title>
</head>
<body>
<h3><%= PromptTitle %></h3>
<div class="message"><%= Message %></div>
<%= Links %>
<asp:PlaceHolder ID="Holder" runat="server" />
</body>
</html>
