<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Verifier" %>
<table>
<tr><td>使用验证码</td><td><asp:CheckBoxList ID="EnabledCode" runat="server" RepeatLayout="Flow" RepeatDirection="Horizontal"><asp:ListItem Value="1">注册</asp:ListItem><asp:ListItem Value="2">登录</asp:ListItem><asp:ListItem Value="4">发帖</asp:ListItem><asp:ListItem Value="8">短消息</asp:ListItem><asp:ListItem Value="16">修改资料</asp:ListItem></asp:CheckBoxList></td></tr>
<tr><td>图片宽度</td><td><asp:TextBox ID="Width" runat="server" /></td></tr>
<tr><td>图片高度</td><td><asp:TextBox ID="Height" runat="server" /></td></tr>
<tr><td>字体</td><td><asp:DropDownList ID="FontFamily" runat="server"><asp:ListItem>Arial</asp:ListItem><asp:ListItem>Verdana</asp:ListItem><asp:ListItem>Tahoma</asp:ListItem><asp:ListItem>Courier New</asp:ListItem><asp:ListItem>Times New Roman</asp:ListItem></asp:DropDownList></td></tr>
<tr><td>字号</td><td><asp:TextBox ID="FontSize" runat="server" /></td></tr>
<tr><td>粗体</td><td><asp:CheckBox ID="Bold" runat="server" /></td></tr>
<tr><td>斜体</td><td><asp:CheckBox ID="Italic" runat="server" /></td></tr>
<tr><td>干扰点数</td><td><asp:TextBox ID="Impurity" runat="server" /></td></tr>
</table>
<asp:Button ID="btn" runat="server" Text="保存" OnClick="Save" />
