// 日期输入：calendar.setHook(输入框) 请管理员输入 yyyy-MM-dd 格式的日期，填入该输入框
var calendar = {
	setHook: function (input) {
		var value = window.prompt("请输入日期 (yyyy-MM-dd)，留空为永久", input.value);
		if (value === null) return;
		if (value == "" || /^\d{4}-\d{2}-\d{2}$/.test(value)) input.value = value;
		else alert("日期格式应为 yyyy-MM-dd");
	}
};
