/*
 * Wraps one trade record row as a read-only object: the constructor copies each column once and
 * the properties return those copies.
 */
using System;
using System.Data;

using DalroNia.Provider;
using DalroNia.Kernel;
using DalroNia.Kernel.Handlers;
using static DalroNia.Kernel.DALFactory.DataAccess;

namespace DalroNia.Kernel.Entity
{
	/// <summary>
	/// 表示交易记录对象
	/// </summary>
	public class Record
	{
		private int _id;
		private string _remark;
		private string _buyer;
		private int _buyerId;
		private string _seller;
		private int _sellerId;
		private int _total;
		private int _tax;
		private DateTime _addTime;

		/// <summary>
		/// Id, BuyerId, SellerId, Total and Tax are cast directly to int and AddTime to DateTime,
		/// so a DBNull or a differently typed value in those columns throws. Text columns go
		/// through ToString, which turns DBNull into an empty string.
		/// </summary>
		public Record(DataRow rs)
		{
			_id = (int)rs["Id"];
			_remark = rs["Remark"].ToString();
			_buyer = rs["Buyer"].ToString();
			_buyerId = (int)rs["BuyerId"];
			_seller = rs["Seller"].ToString();
			_sellerId = (int)rs["SellerId"];
			_total = (int)rs["Total"];
			_tax = (int)rs["Tax"];
			_addTime = (DateTime)rs["AddTime"];
		}

		public int Id
		{
			get
			{
				return _id;
			}
		}
		public string Remark
		{
			get
			{
				return _remark;
			}
		}
		public string Buyer
		{
			get
			{
				return _buyer;
			}
		}
		public int BuyerId
		{
			get
			{
				return _buyerId;
			}
		}
		public string Seller
		{
			get
			{
				return _seller;
			}
		}
		public int SellerId
		{
			get
			{
				return _sellerId;
			}
		}
		public int Total
		{
			get
			{
				return _total;
			}
		}
		public int Tax
		{
			get
			{
				return _tax;
			}
		}
		/// <summary>
		/// Returns the time as text in the DateTimeHandler.DateTimeFormat pattern rather than as a
		/// DateTime.
		/// </summary>
		public string AddTime
		{
			get
			{
				return _addTime.ToString(DateTimeHandler.DateTimeFormat);
			}
		}
	}
}
