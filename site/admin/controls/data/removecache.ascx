<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.RemoveCache" %>
<%@ Register TagPrefix="dn" Namespace="DalroNia.Provider" Assembly="DalroNia.Provider" %>
<p>当前缓存项：</p>
<dn:Span ID="cacheditems" runat="server" />
<input type="submit" value="删除选定的缓存项" />
