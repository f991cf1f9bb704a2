<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Header" %>
<div id="header"><h1>论坛管理</h1><p>版本 <%= Version %> | <a href="../index.aspx" target="_top">论坛首页</a></p></div>
