using System;
using DalroNia.Provider;
using System.Web;
using System.Web.UI;
using DalroNia.Kernel.Entity;
using DalroNia.Kernel.IDAL;
namespace DalroNia.Kernel
{
	/// <summary>
	/// Property 的摘要说明。
	/// </summary>
	public class Property
	{
		/// <summary>
		/// 论坛名称
		/// </summary>
		public string ForumName
		{
			get
			{
				return DalroNia.Provider.Settings.Basis.ForumName;
			}
		}
		/// <summary>
		/// 版本号
		/// </summary>
		public string Version
		{
			get
			{
				return "";
			}
		}
		/// <summary>
		/// 版权信息
		/// </summary>
		public string CopyRight
		{
			get
			{
				return DalroNia.Provider.Settings.Basis.CopyRight;
			}
		}
		/// <summary>
		/// 备案信息
		/// </summary>
		public string ICP
		{
			get
			{
				return DalroNia.Provider.Settings.Basis.ICP;
			}
		}
	}
}
