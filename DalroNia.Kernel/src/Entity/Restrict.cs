/*
 * Restrict holds a board's credit thresholds and on/off restrictions as public fields. Their
 * defaults, zero credit and every flag false, are what Board uses when its Restrict column is
 * empty. ToString writes the fields out as XML through Serializer.ObjectToXml.
 */
using DalroNia.Provider;

namespace DalroNia.Kernel.Entity
{
	public class Restrict
	{
		public int RequireCreditForNewTopic=0;
		public int RequireCreditForNewReply=0;
		public int RequireCreditForNewVote=0;
		public int RequireCreditForQuote=0;
		public int RequireCreditForVote=0;
		public int RequireCreditForViewElite=0;
		public bool DisabledBoard=false;
		public bool RequireLogin=false;
		public bool DisallowNewTopic=false;
		public bool DisallowNewReply=false;
		public bool DisallowModifyTopic=false;
		public bool DisallowDeleteTopic=false;
		public bool DisallowMoveTopic=false;
		public override string ToString()
		{
			return Serializer.ObjectToXml(this);
		}
	}
}
