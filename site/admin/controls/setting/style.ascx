<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.StyleE" %>
<table>
<tr><td>默认模板</td><td><asp:DropDownList ID="DefaultTemplate" runat="server" /></td></tr>
<tr><td>首页显示友情链接</td><td><asp:CheckBox ID="ShowFriendLink" runat="server" /></td></tr>
<tr><td>显示在线用户</td><td><asp:CheckBoxList ID="OnlineUsersShowAt" runat="server" RepeatLayout="Flow" RepeatDirection="Horizontal"><asp:ListItem Value="2">首页</asp:ListItem><asp:ListItem Value="4">版面</asp:ListItem></asp:CheckBoxList></td></tr>
<tr><td>在线用户显示方式</td><td><asp:RadioButtonList ID="OnlineUsersShowMode" runat="server" RepeatLayout="Flow" RepeatDirection="Horizontal"><asp:ListItem Value="2">只显示人数</asp:ListItem><asp:ListItem Value="4">列出全部在线者</asp:ListItem><asp:ListItem Value="8">只列出在线会员</asp:ListItem></asp:RadioButtonList></td></tr>
<tr><td>每页主题数</td><td><asp:TextBox ID="TopicPageSize" runat="server" /></td></tr>
<tr><td>每页回复数</td><td><asp:TextBox ID="ReplyPageSize" runat="server" /></td></tr>
<tr><td>每页会员数</td><td><asp:TextBox ID="MemberPageSize" runat="server" /></td></tr>
<tr><td>使用快速发帖</td><td><asp:CheckBox ID="EnabledQuickPost" runat="server" /></td></tr>
<tr><td>提示页跳转延时（毫秒）</td><td><asp:TextBox ID="DelayOfMessageShow" runat="server" /></td></tr>
<tr><td>首页最后主题标题长度</td><td><asp:TextBox ID="MaxLengthOfLastTopicTitleAtIndex" runat="server" /></td></tr>
<tr><td>版面主题标题长度</td><td><asp:TextBox ID="MaxLengthOfTopicTitleAtBoard" runat="server" /></td></tr>
<tr><td>新主题标记时限（小时）</td><td><asp:TextBox ID="NewTopicLimitHours" runat="server" /></td></tr>
<tr><td>显示浮动用户信息</td><td><asp:CheckBox ID="ShowFloatUserInfo" runat="server" /></td></tr>
</table>
<asp:Button ID="btn" runat="server" Text="保存" OnClick="Save" />
