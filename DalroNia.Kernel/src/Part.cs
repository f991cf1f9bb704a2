namespace DalroNia.Kernel
{
	/// <summary>
	/// Part 的摘要说明。
	/// </summary>
	public class Part:BaseControl
	{
		/// <summary>
		/// 控件参数
		/// </summary>
		protected string _parameters=null;
		public virtual void SetParameters(string parameters)
		{
			_parameters = parameters;
		}
	}
}
