<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.ExecuteSql" %>
<p>SQL 语句（表名前缀写作 &lt;@'@&gt;）：</p>
<asp:TextBox ID="sql" runat="server" TextMode="MultiLine" Rows="8" Columns="80" />
<asp:Button ID="btn" runat="server" Text="执行" OnClick="SavePost" />
