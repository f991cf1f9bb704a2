/*
 * Vote turns a poll row into item texts, per-item ticket counts, a total, and a percentage string
 * for each item.
 */
using System;
using System.Data;
using DalroNia.Provider;
using DalroNia.Kernel.Handlers;
namespace DalroNia.Kernel.Entity
{
	/// <summary>
	/// 投票实体
	/// </summary>
	public class Vote
	{
		public Vote(DataRow rs)
		{
			// Each ".vote-item-split\n" is removed and the rest is split on newlines, giving one
			// item per line.
			string[] items = rs["Items"].ToString().Replace(".vote-item-split\n","").Split('\n');
			Id=(int)rs["Id"];
			Multivote = (bool)rs["Multiable"];
			this.Type = (this.Multivote == true) ? VoteType.Multichoice : VoteType.Singlechoice;
			this.Users = rs["Users"].ToString();
			string tickets = rs["Tickets"].ToString();
			// Tickets is a comma-separated list of counts; an empty value gives zero counts, one
			// per item. A non-empty list needs at least as many counts as there are items, because
			// GetVoteItems indexes Tickets by item.
			if(tickets != "")
			{
				Tickets = this.GetTickets(tickets.Split(','));
			}
			else
			{
				Tickets = new int[items.Length];
			}
			for(int i = 0; i <Tickets.Length;i++)
			{
				// Total is summed before GetVoteItems runs, because each Rate divides by it.
				Total += Tickets[i];
			}
			Items = this.GetVoteItems(items);
			Require=(int)rs["Require"];
			Expirty=(int)rs["Expirty"];
			AddTime=(DateTime)rs["AddTime"];
		}
		public int Id;
		public string Type;
		public VoteItems[] Items;
		public string Users;
		public int[] Tickets;
		public int Expirty;
		public DateTime AddTime;
		public int Require;
		public bool Multivote;
		public int Total;
		private VoteItems[] GetVoteItems(string[] vs)
		{
			VoteItems[] items = new VoteItems[vs.Length];
			for(int i = 0; i < vs.Length; i++)
			{
				items[i] = new VoteItems();
				items[i].Text = Text.TextEncode(vs[i]);
				items[i].Value = i.ToString();
				items[i].Tickets = Tickets[i];
				// An item with no tickets reads "0" rather than "0.00". When Total is 0 and no
				// count is negative, every item takes this branch, so there is no division by
				// zero. Otherwise 3 tickets out of 8 gives "37.50".
				if(items[i].Tickets == 0)
				{
					items[i].Rate = "0";
				}
				else
				{
					items[i].Rate = String.Format("{0:f2}",((double)items[i].Tickets/(double)Total*100d));
				}
			}
			return items;
		}
		private int[] GetTickets(String[] s)
		{
			int[] ti = new int[s.Length];
			for(int i=0;i<ti.Length;i++)
			{
				// int.Parse throws FormatException on any non-numeric part, including the empty
				// last part of "1,2,".
				ti[i]=int.Parse(s[i]);
			}
			return ti;
		}
	}
	public class VoteItems
	{
		public string Text;
		public string Value;
		public int Tickets;
		public string Rate;
	}
}
