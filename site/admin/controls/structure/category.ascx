<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Category" %>
<p><a href="structure.aspx?action=category&amp;operation=list">分类列表</a> | <a href="structure.aspx?action=category&amp;operation=add">添加分类</a></p>
<asp:Panel ID="AddPanel" runat="server" Visible="false">
<table>
<tr><td>分类名称</td><td><asp:TextBox ID="Name" runat="server" /></td></tr>
<tr><td>分类简介</td><td><asp:TextBox ID="Desc" runat="server" /></td></tr>
<tr><td>水平布局</td><td><asp:CheckBox ID="Horizontal" runat="server" /></td></tr>
<tr><td>布局列数</td><td><asp:TextBox ID="Columns" runat="server" Text="2" /></td></tr>
<tr><td>显示</td><td><asp:CheckBox ID="visible" runat="server" Checked="true" /></td></tr>
</table>
<asp:Button ID="btn" runat="server" Text="添加" OnClick="Save" />
</asp:Panel>
<asp:DataGrid ID="dg" runat="server" AutoGenerateColumns="false" DataKeyField="Id" OnEditCommand="onedit" OnCancelCommand="oncancel" OnUpdateCommand="onupdate" OnDeleteCommand="ondelete" OnItemDataBound="ItemDataBound">
<Columns>
<asp:TemplateColumn HeaderText="名称"><ItemTemplate><%# Eval("CategoryName") %></ItemTemplate><EditItemTemplate> <asp:TextBox ID="name" runat="server" Text='<%# Eval("CategoryName") %>' /></EditItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn HeaderText="简介"><ItemTemplate><%# Eval("Description") %></ItemTemplate><EditItemTemplate> <asp:TextBox ID="desc" runat="server" Text='<%# Eval("Description") %>' /></EditItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn HeaderText="排序"><ItemTemplate><%# Eval("SortId") %></ItemTemplate><EditItemTemplate> <asp:TextBox ID="sortid" runat="server" Text='<%# Eval("SortId") %>' /></EditItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn HeaderText="水平布局"><ItemTemplate><%# Eval("Horizontal").Equals(true) ? "是" : "否" %></ItemTemplate><EditItemTemplate> <asp:CheckBox ID="horizontal" runat="server" Checked='<%# Eval("Horizontal").Equals(true) %>' /></EditItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn HeaderText="列数"><ItemTemplate><%# Eval("Columns") %></ItemTemplate><EditItemTemplate> <asp:TextBox ID="columns" runat="server" Text='<%# Eval("Columns") %>' /></EditItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn HeaderText="显示"><ItemTemplate><%# Eval("Visible").Equals(true) ? "是" : "否" %></ItemTemplate><EditItemTemplate> <asp:CheckBox ID="visible" runat="server" Checked='<%# Eval("Visible").Equals(true) %>' /></EditItemTemplate></asp:TemplateColumn>
<asp:EditCommandColumn EditText="编辑" UpdateText="更新" CancelText="取消" />
<asp:ButtonColumn CommandName="Delete" Text="删除" />
</Columns>
</asp:DataGrid>
