/*
 * Keeps Credit objects in the untyped list that CollectionBase supplies, with typed add, remove
 * and index access, and a lookup that returns the first Credit whose Field equals a given string.
 */
using System;
using System.Collections;
using DalroNia.Kernel.Entity;
namespace DalroNia.Kernel
{
	/// <summary>
	/// 积分体系集合
	/// </summary>
	[Serializable]
	public class CreditCollection:CollectionBase
	{
		public virtual void Add(Credit l)
		{
			this.InnerList.Add(l);
		}
		public virtual void Remove(Credit l)
		{
			this.InnerList.Remove(l);
		}
		public virtual void Remove(int index)
		{
			this.InnerList.RemoveAt(index);
		}
		public void Clear()
		{
			this.InnerList.Clear();
		}
		/// <summary>
		/// 积分明细列表
		/// </summary>
		public Credit this[int index]
		{
			get
			{
				return (Credit)this.InnerList[index];
			}
			set
			{
				this.InnerList[index] = value;
			}
		}
		/// <summary>
		/// 积分明细列表
		/// </summary>
		public Credit this[string index]
		{
			get
			{
				Credit c = null;
				for (int i = 0; i < this.InnerList.Count; i++)
				{
					c = (Credit)this.InnerList[i];
					if (c.Field == index)
						break;
					// Clearing c after each miss makes the lookup return null when nothing
					// matches, including on an empty list.
					c = null;
				}
				return c;
			}
		}
	}
}
