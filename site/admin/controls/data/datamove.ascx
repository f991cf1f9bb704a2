<%@ Control Language="C#" AutoEventWireup="true" Inherits="DalroNia.Admin.DataMove" %>
<script type="text/javascript">
function chkPost() { return confirm("确定把源版面的全部主题转移到目的版面吗？"); }
</script>
<% System.Data.DataRowCollection boards = DalroNia.Kernel.Handlers.UtilityHandler.GetBoardList(conn).Rows; %>
<p>源版面：<select name="source"><% foreach (System.Data.DataRow r in boards) { %><option value="<%= r["Id"] %>"><%= Server.HtmlEncode(r["BoardName"].ToString()) %></option><% } %></select>
目的版面：<select name="target"><% foreach (System.Data.DataRow r in boards) { %><option value="<%= r["Id"] %>"><%= Server.HtmlEncode(r["BoardName"].ToString()) %></option><% } %></select></p>
<asp:Button ID="btn" runat="server" Text="转移" OnClick="move" />
