<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Alter" %>
<table>
<tr><td>用户名</td><td><asp:Label ID="Username" runat="server" /></td></tr>
<tr><td>新密码</td><td><asp:TextBox ID="Password" runat="server" /> 留空不改</td></tr>
<tr><td>用户组</td><td><asp:DropDownList ID="grouplist" runat="server" /></td></tr>
<tr><td>用户组有效期至</td><td><input type="text" id="GroupExpirty" runat="server" /></td></tr>
<tr><td>性别</td><td><asp:RadioButtonList ID="Sex" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow"><asp:ListItem Value="1" Text="男" /><asp:ListItem Value="0" Text="女" /></asp:RadioButtonList></td></tr>
<tr><td>电子邮件</td><td><input type="text" id="Email" runat="server" /></td></tr>
<tr><td>积分</td><td><asp:TextBox ID="Credit0" runat="server" /></td></tr>
<tr><td>金钱</td><td><asp:TextBox ID="Credit1" runat="server" /></td></tr>
<tr><td>主题数</td><td><asp:TextBox ID="Topics" runat="server" /></td></tr>
<tr><td>回复数</td><td><asp:TextBox ID="Replies" runat="server" /></td></tr>
<tr><td>精华数</td><td><asp:TextBox ID="Elites" runat="server" /></td></tr>
<tr><td>被删数</td><td><asp:TextBox ID="Deletes" runat="server" /></td></tr>
<tr><td>今日上传大小</td><td><asp:TextBox ID="TodayUploadTotal" runat="server" /></td></tr>
<tr><td>今日上传个数</td><td><asp:TextBox ID="TodayUploadCount" runat="server" /></td></tr>
<tr><td>登录次数</td><td><asp:TextBox ID="Logins" runat="server" /></td></tr>
<tr><td>最后 IP</td><td><asp:TextBox ID="LastIp" runat="server" /></td></tr>
<tr><td>最后访问</td><td><asp:TextBox ID="LastTime" runat="server" /></td></tr>
<tr><td>注册 IP</td><td><asp:TextBox ID="JoinIp" runat="server" /></td></tr>
<tr><td>注册时间</td><td><asp:TextBox ID="JoinTime" runat="server" /></td></tr>
<tr><td>在线</td><td><asp:RadioButtonList ID="Online" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow"><asp:ListItem Value="1" Text="是" /><asp:ListItem Value="0" Text="否" /></asp:RadioButtonList></td></tr>
<tr><td>在线时长</td><td><asp:TextBox ID="OnlineTotal" runat="server" /></td></tr>
<tr><td>锁定</td><td><asp:RadioButtonList ID="Locked" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow"><asp:ListItem Value="1" Text="是" /><asp:ListItem Value="0" Text="否" /></asp:RadioButtonList></td></tr>
<tr><td>解锁时间</td><td><input type="text" id="UnlockTime" runat="server" /></td></tr>
<tr><td>已审核</td><td><asp:RadioButtonList ID="Approved" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow"><asp:ListItem Value="1" Text="是" /><asp:ListItem Value="0" Text="否" /></asp:RadioButtonList></td></tr>
<tr><td>密码问题</td><td><input type="text" id="Question" runat="server" /></td></tr>
<tr><td>密码答案</td><td><input type="text" id="Answer" runat="server" /> 留空不改</td></tr>
<tr><td>登录问题</td><td><input type="text" id="LoginQuestion" runat="server" /></td></tr>
<tr><td>登录答案</td><td><input type="text" id="LoginAnswer" runat="server" /> 留空不改</td></tr>
<tr><td>头像</td><td><input type="text" id="Avatar" runat="server" /></td></tr>
<tr><td>头衔</td><td><input type="text" id="Visualization" runat="server" /></td></tr>
<tr><td>签名</td><td><textarea id="Signature" runat="server" rows="4" cols="50"></textarea></td></tr>
<tr><td>昵称</td><td><input type="text" id="NickName" runat="server" /></td></tr>
<tr><td>职位</td><td><input type="text" id="Rank" runat="server" /></td></tr>
<tr><td>生日</td><td><input type="text" id="Year" runat="server" />年 <select id="Month" runat="server"><option value=""></option><option value="1">1</option><option value="2">2</option><option value="3">3</option><option value="4">4</option><option value="5">5</option><option value="6">6</option><option value="7">7</option><option value="8">8</option><option value="9">9</option><option value="10">10</option><option value="11">11</option><option value="12">12</option></select>月 <select id="Day" runat="server"><option value=""></option><option value="1">1</option><option value="2">2</option><option value="3">3</option><option value="4">4</option><option value="5">5</option><option value="6">6</option><option value="7">7</option><option value="8">8</option><option value="9">9</option><option value="10">10</option><option value="11">11</option><option value="12">12</option><option value="13">13</option><option value="14">14</option><option value="15">15</option><option value="16">16</option><option value="17">17</option><option value="18">18</option><option value="19">19</option><option value="20">20</option><option value="21">21</option><option value="22">22</option><option value="23">23</option><option value="24">24</option><option value="25">25</option><option value="26">26</option><option value="27">27</option><option value="28">28</option><option value="29">29</option><option value="30">30</option><option value="31">31</option></select>日</td></tr>
<tr><td>星座</td><td><select id="Star" runat="server"><option value=""></option><option value="白羊座">白羊座</option><option value="金牛座">金牛座</option><option value="双子座">双子座</option><option value="巨蟹座">巨蟹座</option><option value="狮子座">狮子座</option><option value="处女座">处女座</option><option value="天秤座">天秤座</option><option value="天蝎座">天蝎座</option><option value="射手座">射手座</option><option value="摩羯座">摩羯座</option><option value="水瓶座">水瓶座</option><option value="双鱼座">双鱼座</option></select></td></tr>
<tr><td>血型</td><td><select id="Blood" runat="server"><option value=""></option><option value="A">A</option><option value="B">B</option><option value="AB">AB</option><option value="O">O</option></select></td></tr>
<tr><td>婚姻状况</td><td><select id="Marriage" runat="server"><option value=""></option><option value="未婚">未婚</option><option value="已婚">已婚</option></select></td></tr>
<tr><td>国籍</td><td><select id="Nationality" runat="server"><option value=""></option><option value="中国">中国</option><option value="其他">其他</option></select></td></tr>
<tr><td>省份</td><td><input type="text" name="Province" value="<%= Server.HtmlEncode(Province) %>" /></td></tr>
<tr><td>城市</td><td><input type="text" name="City" value="<%= Server.HtmlEncode(City) %>" /></td></tr>
<tr><td>地址</td><td><input type="text" id="Address" runat="server" /></td></tr>
<tr><td>邮编</td><td><input type="text" id="Postcode" runat="server" /></td></tr>
<tr><td>电话</td><td><input type="text" id="Telephone" runat="server" /></td></tr>
<tr><td>手机</td><td><input type="text" id="Cellphone" runat="server" /></td></tr>
<tr><td>学历</td><td><select id="Education" runat="server"><option value=""></option><option value="高中">高中</option><option value="大专">大专</option><option value="本科">本科</option><option value="硕士">硕士</option><option value="博士">博士</option></select></td></tr>
<tr><td>工作</td><td><select id="Work" runat="server"><option value=""></option><option value="在职">在职</option><option value="学生">学生</option><option value="其他">其他</option></select></td></tr>
<tr><td>职业</td><td><select id="Occupation" runat="server"><option value=""></option><option value="计算机">计算机</option><option value="教育">教育</option><option value="金融">金融</option><option value="其他">其他</option></select></td></tr>
<tr><td>收入</td><td><select id="Income" runat="server"><option value=""></option><option value="2000以下">2000以下</option><option value="2000-5000">2000-5000</option><option value="5000以上">5000以上</option></select></td></tr>
<tr><td>证件类型</td><td><select id="IdType" runat="server"><option value=""></option><option value="身份证">身份证</option><option value="护照">护照</option></select></td></tr>
<tr><td>证件号码</td><td><input type="text" id="IdNumber" runat="server" /></td></tr>
<tr><td>主页</td><td><input type="text" id="Homepage" runat="server" /></td></tr>
<tr><td>QQ</td><td><input type="text" id="QQ" runat="server" /></td></tr>
<tr><td>MSN</td><td><input type="text" id="Msn" runat="server" /></td></tr>
<tr><td>Yahoo</td><td><input type="text" id="Yahoo" runat="server" /></td></tr>
<tr><td>GTalk</td><td><input type="text" id="GTalk" runat="server" /></td></tr>
<tr><td>淘宝</td><td><input type="text" id="Taobao" runat="server" /></td></tr>
<tr><td>支付宝</td><td><input type="text" id="Alipay" runat="server" /></td></tr>
<tr><td>论坛风格</td><td><select id="template" runat="server"></select></td></tr>
<tr><td>每页主题数</td><td><select id="tps" runat="server"><option value="0">默认</option><option value="10">10</option><option value="20">20</option><option value="30">30</option><option value="50">50</option></select></td></tr>
<tr><td>每页回复数</td><td><select id="rps" runat="server"><option value="0">默认</option><option value="10">10</option><option value="20">20</option><option value="30">30</option><option value="50">50</option></select></td></tr>
<tr><td>时区</td><td><select id="timezone" runat="server"><option value="9999">默认</option><option value="-12">GMT-12</option><option value="-11">GMT-11</option><option value="-10">GMT-10</option><option value="-9">GMT-9</option><option value="-8">GMT-8</option><option value="-7">GMT-7</option><option value="-6">GMT-6</option><option value="-5">GMT-5</option><option value="-4">GMT-4</option><option value="-3">GMT-3</option><option value="-2">GMT-2</option><option value="-1">GMT-1</option><option value="0">GMT+0</option><option value="1">GMT+1</option><option value="2">GMT+2</option><option value="3">GMT+3</option><option value="4">GMT+4</option><option value="5">GMT+5</option><option value="6">GMT+6</option><option value="7">GMT+7</option><option value="8">GMT+8</option><option value="9">GMT+9</option><option value="10">GMT+10</option><option value="11">GMT+11</option><option value="12">GMT+12</option></select></td></tr>
<tr><td>日期格式</td><td><select id="dateformat" runat="server"><option value="">默认</option><option value="yyyy-MM-dd">yyyy-MM-dd</option><option value="yyyy/MM/dd">yyyy/MM/dd</option><option value="MM/dd/yyyy">MM/dd/yyyy</option></select></td></tr>
<tr><td>时间格式</td><td><asp:RadioButtonList ID="timeformat" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow"><asp:ListItem Value="" Text="默认" /><asp:ListItem Value="HH:mm" Text="24 小时" /><asp:ListItem Value="hh:mm tt" Text="12 小时" /></asp:RadioButtonList></td></tr>
<tr><td>新短消息弹出提示</td><td><asp:RadioButtonList ID="messageprompt" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow"><asp:ListItem Value="1" Text="弹出" /><asp:ListItem Value="0" Text="不弹出" /></asp:RadioButtonList></td></tr>
<tr><td>短消息提示音</td><td><asp:RadioButtonList ID="messagesound" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow"><asp:ListItem Value="default" Text="默认" /><asp:ListItem Value="none" Text="无" /></asp:RadioButtonList></td></tr>
<tr><td>隐身登录</td><td><asp:RadioButtonList ID="fadedlogin" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow"><asp:ListItem Value="1" Text="是" /><asp:ListItem Value="0" Text="否" /></asp:RadioButtonList></td></tr>
<tr><td>显示签名</td><td><asp:RadioButtonList ID="showsignature" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow"><asp:ListItem Value="1" Text="是" /><asp:ListItem Value="0" Text="否" /></asp:RadioButtonList></td></tr>
</table>
<asp:Button ID="btn" runat="server" Text="保存" OnClick="btSaveData" />
