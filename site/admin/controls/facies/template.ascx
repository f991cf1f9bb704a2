<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Kernel.BaseControl" %>
<table>
<tr><th>标识</th><th>名称</th><th>说明</th><th>操作</th></tr>
<% foreach (DalroNia.Kernel.Entity.Template t in DalroNia.Kernel.TemplateConfig.Instance.Templates) { %>
<tr><td><%= Server.HtmlEncode(t.Identifier) %></td><td><%= Server.HtmlEncode(t.Name) %></td><td><%= Server.HtmlEncode(t.Description) %></td><td><a href="facies.aspx?action=files&amp;identifier=<%= Server.UrlEncode(t.Identifier) %>">编辑文件</a> | <a href="download.aspx?type=template&amp;identifier=<%= Server.UrlEncode(t.Identifier) %>">下载</a></td></tr>
<% } %>
</table>
