/*
 * Gives admin controls a connection, a current user and a data service, each created on first use,
 * and in OnInit stops any user missing from the administrator list before the Load handlers run.
 * Prompt and Finish close the shared connection before the page is left.
 */
using System;
using System.Data;
using DalroNia.Provider;
using DalroNia.Kernel.Entity;
using DalroNia.Kernel.IDAL;
using DalroNia.Kernel.Handlers;
using System.Web.UI;

namespace DalroNia.Kernel
{
	/// <summary>
	/// BaseControl 的摘要说明。
	/// </summary>
	public class BaseControl : UserControl
	{
		/// <summary>
		/// 数据库连接模式
		/// </summary>
		private Connection _conn = null;
		public Connection conn
		{
			get
			{
				if(this._conn==null)
					this._conn = new Connection();
				return this._conn;
			}
		}
		/// <summary>
		/// 当前用户
		/// </summary>
		private User _user = null;
		public User user
		{
			get
			{
				if(this._user==null)
					this._user=new User(conn);
				return this._user;
			}
		}
		/// <summary>
		/// 管理员访问控制
		/// </summary>
		private Administrator _administrator = null;
		public Administrator administrator
		{
			get
			{
				// Null until OnInit has found the user's administrator row.
				return this._administrator;
			}
		}
		/// <summary>
		/// 基础数据库控制
		/// </summary>
		private IDataService _db = null;
		public IDataService Db
		{
			get
			{
				if(this._db==null)
					this._db=DALFactory.DataAccess.DataService;
				return this._db;
			}
		}
		/// <summary>
		/// 消息提示
		/// </summary>
		public void Prompt(string message)
		{
			this.Prompt(message,null,null,null,true);
		}
		public void Prompt(string message,string title=null,string links=null,string autojump=null,bool showback=true)
		{
			this.Finish();
			// Finish runs first, so the connection is closed before the request moves to
			// /prompt.aspx. Each argument is URL-encoded, and showback becomes true or false.
			Server.Transfer("/prompt.aspx?message="+Text.UrlEncode(message)+"&title="+Text.UrlEncode(title)+"&links="+Text.UrlEncode(links)+"&autojump="+Text.UrlEncode(autojump)+(showback?"&showback=true":"&showback=false"));
			Fetch.End();
		}
		/// <summary>
		/// 完成操作 关闭所有
		/// </summary>
		protected virtual void Finish()
		{
			// This does nothing when conn was never read or is not connected.
			if(this._conn==null)
				return;
			if(!this._conn.Connected)
				return;
			this._conn.Close();
		}
		protected void FinishHandler(object sender, EventArgs e)
		{
			this.Finish();
		}
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			DataTable dt = UserHandler.GetAdministratorList(conn);
			DataRow[] rows = dt.Select("UID="+user.UID);
			// A user absent from the list is stopped by Terminator before _administrator is set.
			if(rows.Length<1)
				new Terminator().Throw("你不具备管理员身分!");
			this._administrator = new Administrator(rows[0]);
		}
	
	}
}
