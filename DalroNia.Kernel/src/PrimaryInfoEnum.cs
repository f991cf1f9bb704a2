using System;

namespace DalroNia.Kernel 
{

	/// <summary>
	/// 动作名称
	/// </summary>
	public enum Action
	{
		NewTopic,
		NewReply,
		DeleteTopic,
		DeleteReply,
		Vote,
		Elite,
		Top,
		Upload,
		Download,
		Search,
		Regist,
		Login
	}
	/// <summary>
	/// 操作间隔动作
	/// </summary>
	public enum ActionSpanEnum
	{
		Visit,
		Post,
		Search
	}

	/// <summary>
	/// 积分贸易名称
	/// </summary>
	public enum TradeItem
	{
		Transfer,
		Topic,
		Attach,
		Position
	}

	/// <summary>
	/// 用户搜索权限 (NormalPermission.UserSearch 的位)
	/// </summary>
	public enum OperateUserSearch
	{
		ByName = 1,
		ByDate = 2
	}

	/// <summary>
	/// 自定义头像权限 (NormalPermission.UserCustomFace 的位)
	/// </summary>
	public enum OperateUserCustomFace
	{
		Default = 1,
		Custom = 2,
		Remote = 4
	}

	/// <summary>
	/// 签名权限 (NormalPermission.UserSignature 的位)
	/// </summary>
	public enum OperateUserSignature
	{
		Text = 1,
		Forum = 2,
		HTML = 4,
		Code = 8
	}

	/// <summary>
	/// 用户组的取用范围：Board 为版面许可中按编号取的用户组
	/// </summary>
	public enum GroupDomain
	{
		Board
	}
}
