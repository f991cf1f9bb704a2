<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Access" %>
<p>短消息共 <asp:Label ID="total" runat="server" /> 条，已读 <asp:Label ID="read" runat="server" /> 条，收发双方都已删除 <asp:Label ID="predel" runat="server" /> 条。</p>
<p>删除 <select id="days" runat="server"><option value="0">当天以前</option><option value="7">7 天以前</option><option value="30">30 天以前</option><option value="90">90 天以前</option><option value="180">180 天以前</option></select> 的
<select id="items" runat="server"><option value="1">收发双方都已删除的</option><option value="2">已读的</option><option value="3">所有</option></select> 短消息
<input type="submit" value="清理" /></p>
<p><asp:Label ID="result" runat="server" /></p>
