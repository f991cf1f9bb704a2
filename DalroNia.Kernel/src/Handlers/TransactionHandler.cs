/*
 * Stores trades in the transaction table and works out the tax on them. Record formats an insert
 * statement, passing the text values through Text.SqlEncode, and runs it on the caller's
 * Connection. GetTax picks the tax settings for the trade kind, applies a rate, then a cap and a
 * floor.
 */
using DalroNia.Provider;
using static DalroNia.Provider.Settings;
using DalroNia.Kernel.Entity;

namespace DalroNia.Kernel.Handlers
{
	public class TransactionHandler
	{
		#region public static void Record(...)
		public static void Record(TradeItem tradeitem, int itemid, string remark, string buyer, int buyerid, string seller, int sellerid, int total, int tax, Connection conn)
		{
            // There is no column list, so the value order (item kind, item id, remark, buyer,
            // buyer id, seller, seller id, total, tax) must match the table's column order.
            string sql = "insert into " + UnitTable.TransactionRecord + " values ('{0}',{1},'{2}','{3}',{4},'{5}',{6},{7},{8})";
            sql = string.Format(sql, (int)tradeitem, itemid, Text.SqlEncode(remark), Text.SqlEncode(buyer), buyerid, Text.SqlEncode(seller), sellerid, total, tax);
	
            conn.ExecuteNonQuery(sql);
		}
		#endregion

		public static int GetTax(TradeItem tradeitem, int total)
		{
			TaxStrategy taxStrategy = null;
			int tax;
			// Any value not listed, including an undefined number cast to TradeItem, uses the
			// Transfer settings.
			switch (tradeitem)
			{
				case TradeItem.Transfer:
                default:
					taxStrategy = Tax.Transfer;
					break;
				case TradeItem.Topic:
					taxStrategy = Tax.Topic;
					break;
				case TradeItem.Attach:
					taxStrategy = Tax.Attach;
					break;
				case TradeItem.Position:
					taxStrategy = Tax.Position;
					break;
			}
			tax = 0;
			// Totals strictly above Stage use HigherRate; the rest use LowerRate. The result is
			// cut toward zero. A Highest or Lowest of 0 turns that bound off. The floor comes
			// after the cap, so it wins when Lowest exceeds Highest. For example, total 1000,
			// Stage 500, HigherRate 5 and Highest 30 give 50, capped to 30.
			if (total > taxStrategy.Stage)
			{
				tax = (int)(total * taxStrategy.HigherRate / 100f);
				if (tax > taxStrategy.Highest)
				{
					if (taxStrategy.Highest != 0)
					{
						tax = taxStrategy.Highest;
					}
				}
				if (taxStrategy.Lowest != 0)
				{
					if (tax < taxStrategy.Lowest)
					{
						tax = taxStrategy.Lowest;
					}
				}
			}
			else
			{
				tax = (int)(total * taxStrategy.LowerRate / 100f);
				if (tax > taxStrategy.Highest)
				{
					if (taxStrategy.Highest != 0)
					{
						tax = taxStrategy.Highest;
					}
				}
				if (taxStrategy.Lowest != 0)
				{
					if (tax < taxStrategy.Lowest)
					{
						tax = taxStrategy.Lowest;
					}
				}
			}
			return tax;
		}
	}
}
