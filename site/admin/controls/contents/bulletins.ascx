<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Bulletins" %>
<p>论坛公告</p>
<textarea name="bulletinText" rows="6" cols="60"><%= Server.HtmlEncode(BulletinText) %></textarea>
<asp:Button ID="btn" runat="server" Text="保存" OnClick="Save" />
