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
}
