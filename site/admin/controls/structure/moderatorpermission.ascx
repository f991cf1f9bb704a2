<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.CModeratorPermission" %>
<table>
<tr><td>返回地址</td><td><asp:TextBox ID="refurl" runat="server" /></td></tr>
<tr><td>移动主题</td><td><asp:CheckBox ID="AllowMoveTopics" runat="server" /></td></tr>
<tr><td>删除主题</td><td><asp:CheckBox ID="AllowDeleteTopics" runat="server" /></td></tr>
<tr><td>删除回复</td><td><asp:CheckBox ID="AllowDeleteReplies" runat="server" /></td></tr>
<tr><td>编辑主题</td><td><asp:CheckBox ID="AllowEditTopic" runat="server" /></td></tr>
<tr><td>编辑回复</td><td><asp:CheckBox ID="AllowEditReply" runat="server" /></td></tr>
<tr><td>锁定主题</td><td><asp:CheckBox ID="AllowLockTopics" runat="server" /></td></tr>
<tr><td>解锁主题</td><td><asp:CheckBox ID="AllowUnlockTopics" runat="server" /></td></tr>
<tr><td>置顶主题</td><td><asp:CheckBox ID="AllowTopTopics" runat="server" /></td></tr>
<tr><td>取消置顶</td><td><asp:CheckBox ID="AllowUntopTopics" runat="server" /></td></tr>
<tr><td>总置顶</td><td><asp:CheckBox ID="AllowTopAllTopics" runat="server" /></td></tr>
<tr><td>加入精华</td><td><asp:CheckBox ID="AllowEliteTopics" runat="server" /></td></tr>
<tr><td>取消精华</td><td><asp:CheckBox ID="AllowUneliteTopics" runat="server" /></td></tr>
<tr><td>高亮主题</td><td><asp:CheckBox ID="AllowDecorateTopics" runat="server" /></td></tr>
<tr><td>取消高亮</td><td><asp:CheckBox ID="AllowUndecorateTopics" runat="server" /></td></tr>
<tr><td>可操作管理员的内容</td><td><asp:CheckBox ID="AllowOperateAdmin" runat="server" /></td></tr>
<tr><td>可操作总版主的内容</td><td><asp:CheckBox ID="AllowOperateManager" runat="server" /></td></tr>
<tr><td>可操作版主的内容</td><td><asp:CheckBox ID="AllowOperateMedorator" runat="server" /></td></tr>
</table>
<asp:Button ID="btn" runat="server" Text="保存" OnClick="Save" />
