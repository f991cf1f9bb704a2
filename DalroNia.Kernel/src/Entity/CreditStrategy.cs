/*
 * Plain data holder that pairs an action name with seven integer credit values, Credit0 through
 * Credit6.
 */
using System;

namespace DalroNia.Kernel.Entity 
{

	/// <summary>
	/// 赋予鼓励积分策略
	/// </summary>
	public class CreditStrategy
	{
		public string Action;
		public int Credit0;
		public int Credit1;
		public int Credit2;
		public int Credit3;
		public int Credit4;
		public int Credit5;
		public int Credit6;
	}
}
