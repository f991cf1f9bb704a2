<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title>论坛安装向导</title>
</head>
<body>
<h1>论坛安装向导</h1>
<form id="setup" onsubmit="install(); return false;">
<fieldset><legend>论坛信息</legend>
<p>论坛名称 <input name="ForumName" value="我的论坛" /></p>
<p>公司名称 <input name="CompanyName" /></p>
<p>版权信息 <input name="CopyRight" /></p>
<p>ICP 备案 <input name="ICP" /></p>
<p>Cookie 前缀 <input name="Prefix" value="dn" /></p>
<p>论坛密钥 <input name="Token" /></p>
<p>数据表前缀 <input name="tableprefix" value="dn_" /></p>
</fieldset>
<fieldset><legend>数据库</legend>
<p><label><input type="radio" name="dbtype" value="access" checked="checked" /> Access</label>
<label><input type="radio" name="dbtype" value="sqlserver" /> SQL Server</label></p>
<p>SQL Server 服务器 <input name="server" value="localhost" /> 数据库 <input name="dbname" value="forum" />
用户名 <input name="uid" /> 密码 <input name="pwd" type="password" /></p>
</fieldset>
<fieldset><legend>管理员</legend>
<p>用户名 <input name="Admin" /> 密码 <input name="Password" type="password" /></p>
</fieldset>
<p><input type="submit" value="开始安装" /></p>
</form>
<ol id="steps"></ol>
<script type="text/javascript">
var files = ["rewriter", "attach", "basis", "service", "statistic", "style", "tax", "time", "verifier"];
var steps = [];
for (var i = 0; i < files.length; i++) steps.push(["detect", "&file=" + files[i], "检查 Settings/" + files[i] + ".config"]);
steps.push(["init", "", "保存论坛信息与数据库配置"], ["connect", "", "连接数据库"], ["createtables", "", "创建数据表"],
	["initgroup", "", "初始化用户组"], ["initstructure", "", "初始化论坛结构"], ["inituser", "", "创建管理员"],
	["initlevel", "", "初始化等级"], ["dal", "", "检查数据层"], ["delete", "", "完成安装"]);
function install() {
	var form = document.getElementById("setup"), query = "";
	for (var i = 0; i < form.elements.length; i++) {
		var e = form.elements[i];
		if (e.name && (e.type != "radio" || e.checked)) query += "&" + e.name + "=" + encodeURIComponent(e.value);
	}
	var list = document.getElementById("steps");
	list.innerHTML = "";
	run(0, 0);
	function run(s, tries) {
		// init 改写了 web.config，站点随之重启：等 3 秒后发下一步；重启完成前它可能由旧站点应答或无人应答，每秒重发，至多一分钟
		var again = s > 0 && steps[s - 1][0] == "init", xhr = new XMLHttpRequest();
		xhr.open("GET", "Install.aspx?action=" + steps[s][0] + steps[s][1] + query);
		if (again) xhr.timeout = 15000;
		xhr.onloadend = function () {
			var failed = xhr.status != 200 || xhr.responseText != "";
			if (failed && again && tries < 60) {
				setTimeout(function () { run(s, tries + 1); }, 1000);
				return;
			}
			var item = document.createElement("li");
			item.appendChild(document.createTextNode(steps[s][2] + "：" + (failed ? (xhr.responseText || xhr.status) : "成功")));
			list.appendChild(item);
			if (failed) return;
			if (s + 1 < steps.length) {
				setTimeout(function () { run(s + 1, 0); }, steps[s][0] == "init" ? 3000 : 0);
				return;
			}
			var done = document.createElement("li");
			done.innerHTML = '安装完成，<a href="/">进入论坛</a>';
			list.appendChild(done);
		};
		xhr.send(null);
	}
}
</script>
</body>
</html>
