/*
 * Carries a table id with two sequence numbers, Sequence and ProgrSequence. It is a plain mutable
 * holder and does no checks on the values.
 */
using Garverio.OLE.HotelAutomationWrap;

namespace Garverio.LaserSol.Metadata
{
	public class HaTableInfo : BaseObject
	{
		private int tableId;
		private int sequence;
		private int progrSequence;

		public HaTableInfo(int tableId, int sequence, int progrSequence)
		{
			this.tableId = tableId;
			this.sequence = sequence;
			this.progrSequence = progrSequence;
		}

		public int TableId
		{
			get { return tableId; }
			set { tableId = value; }
		}

		public int Sequence
		{
			get { return sequence; }
			set { sequence = value; }
		}

		public int ProgrSequence
		{
			get { return progrSequence; }
			set { progrSequence = value; }
		}
	}
}
