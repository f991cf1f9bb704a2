<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Attach" %>
<table>
<tr><td>附件目录</td><td><asp:TextBox ID="AttachSaveAt" runat="server" /></td></tr>
<tr><td>附件存放方式</td><td><asp:RadioButtonList ID="AttachSaveMode" runat="server" RepeatLayout="Flow" RepeatDirection="Horizontal"><asp:ListItem Value="0">存于附件目录</asp:ListItem><asp:ListItem Value="1">按年/月</asp:ListItem><asp:ListItem Value="2">按年月</asp:ListItem><asp:ListItem Value="3">按日</asp:ListItem><asp:ListItem Value="4">按扩展名</asp:ListItem></asp:RadioButtonList></td></tr>
<tr><td>每天上传总量（KB）</td><td><asp:TextBox ID="AllowUploadTotalPerDay" runat="server" /></td></tr>
<tr><td>每天上传个数</td><td><asp:TextBox ID="AllowUploadCountPerDay" runat="server" /></td></tr>
<tr><td>单个附件大小（KB）</td><td><asp:TextBox ID="AllowAttachSize" runat="server" /></td></tr>
<tr><td>允许的附件类型</td><td><asp:TextBox ID="AllowAttachType" runat="server" /></td></tr>
<tr><td>防止盗链</td><td><asp:CheckBox ID="ProtectAttachLinks" runat="server" /></td></tr>
<tr><td>图片加水印</td><td><asp:CheckBox ID="EnableAddLogo" runat="server" /></td></tr>
<tr><td>水印方式</td><td><asp:RadioButtonList ID="AddLogoMod" runat="server" RepeatLayout="Flow" RepeatDirection="Horizontal"><asp:ListItem Value="0">文字</asp:ListItem><asp:ListItem Value="1">图片</asp:ListItem></asp:RadioButtonList></td></tr>
<tr><td>水印位置</td><td><asp:RadioButtonList ID="LogoPlace" runat="server" RepeatLayout="Flow" RepeatDirection="Horizontal"><asp:ListItem Value="0">指定位置</asp:ListItem><asp:ListItem Value="1">左上</asp:ListItem><asp:ListItem Value="2">右上</asp:ListItem><asp:ListItem Value="3">左下</asp:ListItem><asp:ListItem Value="4">右下</asp:ListItem></asp:RadioButtonList></td></tr>
<tr><td>指定位置（宽, 高）</td><td><asp:TextBox ID="LogoPlace0W" runat="server" /> <asp:TextBox ID="LogoPlace0H" runat="server" /></td></tr>
<tr><td>缩小大图</td><td><asp:CheckBox ID="KeepPics" runat="server" /></td></tr>
<tr><td>缩小到（高, 宽）</td><td><asp:TextBox ID="KeppPicsSizeH" runat="server" /> <asp:TextBox ID="KeppPicsSizeW" runat="server" /></td></tr>
<tr><td>水印文字</td><td><asp:TextBox ID="AddText" runat="server" /></td></tr>
<tr><td>文字位置（宽, 高）</td><td><asp:TextBox ID="AddTextInfoW" runat="server" /> <asp:TextBox ID="AddTextInfoH" runat="server" /></td></tr>
<tr><td>文字字体</td><td><asp:DropDownList ID="AddTextFace" runat="server"><asp:ListItem>Arial</asp:ListItem><asp:ListItem>Verdana</asp:ListItem><asp:ListItem>Tahoma</asp:ListItem><asp:ListItem>Courier New</asp:ListItem><asp:ListItem>Times New Roman</asp:ListItem></asp:DropDownList></td></tr>
<tr><td>文字大小</td><td><asp:TextBox ID="AddTextSize" runat="server" /></td></tr>
<tr><td>文字颜色</td><td><asp:TextBox ID="AddTextColor" runat="server" /></td></tr>
<tr><td>水印图片</td><td><asp:TextBox ID="LogoPath" runat="server" /></td></tr>
<tr><td>水印图片（宽, 高）</td><td><asp:TextBox ID="LogoPathW" runat="server" /> <asp:TextBox ID="LogoPathH" runat="server" /></td></tr>
<tr><td>图片最大显示宽度</td><td><asp:TextBox ID="MaxUploadImageWidth" runat="server" /></td></tr>
</table>
<asp:Button ID="btn" runat="server" Text="保存" OnClick="Save" />
