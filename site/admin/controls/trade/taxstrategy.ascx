<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.TaxStrategy" %>
<table>
<tr><th>交易</th><th>分界值</th><th>高税率(%)</th><th>低税率(%)</th><th>最高税额</th><th>最低税额</th></tr>
<tr><td>转账</td><td><asp:TextBox ID="EStage" runat="server" /></td><td><asp:TextBox ID="EHigherRate" runat="server" /></td><td><asp:TextBox ID="ELowerRate" runat="server" /></td><td><asp:TextBox ID="EHighest" runat="server" /></td><td><asp:TextBox ID="ELowest" runat="server" /></td></tr>
<tr><td>出售主题</td><td><asp:TextBox ID="TStage" runat="server" /></td><td><asp:TextBox ID="THigherRate" runat="server" /></td><td><asp:TextBox ID="TLowerRate" runat="server" /></td><td><asp:TextBox ID="THighest" runat="server" /></td><td><asp:TextBox ID="TLowest" runat="server" /></td></tr>
<tr><td>出售附件</td><td><asp:TextBox ID="AStage" runat="server" /></td><td><asp:TextBox ID="AHigherRate" runat="server" /></td><td><asp:TextBox ID="ALowerRate" runat="server" /></td><td><asp:TextBox ID="AHighest" runat="server" /></td><td><asp:TextBox ID="ALowest" runat="server" /></td></tr>
</table>
<asp:Button ID="btn" runat="server" Text="保存" OnClick="Save" />
