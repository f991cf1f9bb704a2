<%@ Control Language="C#" AutoEventWireup="true" Inherits="DalroNia.Admin.DataFix" %>
<p>重新统计各版面的主题、回复和今日帖数，以及论坛的会员、主题和回复总数。</p>
<asp:Button ID="btn" runat="server" Text="重新统计" OnClick="FixBoard" />
<p><asp:Label ID="result" runat="server" /></p>
