<%@ Page Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Trade" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title>积分交易</title>
</head>
<body>
<form runat="server">
<div id="menu"><asp:HyperLink ID="taxstrategy" runat="server" NavigateUrl="trade.aspx?action=taxstrategy" Text="交易税" /> | <asp:HyperLink ID="strategy" runat="server" NavigateUrl="trade.aspx?action=strategy" Text="积分策略" /> | <asp:HyperLink ID="creditsetting" runat="server" NavigateUrl="trade.aspx?action=creditsetting" Text="积分设置" /></div>
<asp:PlaceHolder ID="Holder" runat="server" />
</form>
</body>
</html>
