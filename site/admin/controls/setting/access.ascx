<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.AccessE" %>
<table>
<tr><td>开放注册</td><td><asp:CheckBox ID="EnabledRegistration" runat="server" /></td></tr>
<tr><td>保留用户名</td><td><asp:TextBox ID="ReserveUsername" runat="server" /></td></tr>
<tr><td>用户名最大长度</td><td><asp:TextBox ID="MaxLengthOfUsername" runat="server" /></td></tr>
<tr><td>用户名最小长度</td><td><asp:TextBox ID="MinLengthOfUsername" runat="server" /></td></tr>
<tr><td>激活方式</td><td><asp:RadioButtonList ID="ActivateMode" runat="server" RepeatLayout="Flow" RepeatDirection="Horizontal"><asp:ListItem Value="0">注册即激活</asp:ListItem><asp:ListItem Value="1">邮件激活</asp:ListItem><asp:ListItem Value="2">人工审核</asp:ListItem></asp:RadioButtonList></td></tr>
<tr><td>激活邮件标题</td><td><asp:TextBox ID="EmailSubject" runat="server" /></td></tr>
<tr><td>激活邮件内容</td><td><textarea name="EmailBody"><%= Server.HtmlEncode(EmailBodyText) %></textarea></td></tr>
<tr><td>找回密码方式</td><td><asp:RadioButtonList ID="PasswordGetBackMode" runat="server" RepeatLayout="Flow" RepeatDirection="Horizontal"><asp:ListItem Value="0">回答问题后直接重设</asp:ListItem><asp:ListItem Value="1">邮件发送验证码</asp:ListItem></asp:RadioButtonList></td></tr>
<tr><td>注册后多少分钟才能发帖</td><td><asp:TextBox ID="WaitMinutesToPostAfterReg" runat="server" /></td></tr>
<tr><td>发帖后多少小时内可编辑</td><td><asp:TextBox ID="MaxReeditDelayHours" runat="server" /></td></tr>
<tr><td>新注册会员的积分</td><td><asp:TextBox ID="CreditsForNewRegister" runat="server" /></td></tr>
<tr><td>在线超时（分钟）</td><td><asp:TextBox ID="UserTimeOut" runat="server" /></td></tr>
<tr><td>两次访问的间隔（秒）</td><td><asp:TextBox ID="VisitSpan" runat="server" /></td></tr>
<tr><td>两次发帖的间隔（秒）</td><td><asp:TextBox ID="PostSpan" runat="server" /></td></tr>
<tr><td>两次搜索的间隔（秒）</td><td><asp:TextBox ID="SearchSpan" runat="server" /></td></tr>
<tr><td>发送欢迎短消息</td><td><asp:CheckBox ID="SendWelcomeMessage" runat="server" /></td></tr>
<tr><td>欢迎短消息</td><td><textarea name="WelcomeMessage"><%= Server.HtmlEncode(WelcomeMessageText) %></textarea></td></tr>
</table>
<asp:Button ID="btn" runat="server" Text="保存" OnClick="Save" />
