/*
 * Holds a table with its orders and a step-sequence flag, and keeps a list of these keyed by
 * Table.Id. A table appears only once when it is added through AddOnce. ResetMovTavId clears
 * IdMovTav across a whole order tree.
 */
using Garverio.Utils;
using System.Collections.Generic;

namespace Garverio.LaserSol.Metadata
{
    public class CloseTableData : BaseObject
    {
        private Table _table;
        private OrdersList _orders;
        private bool _stepSequence;

        public CloseTableData(Table table, OrdersList orders, bool stepSequence)
        {
            _table = table;
            _orders = orders;
            _stepSequence = stepSequence;
        }

        public Table Table
        {
            get { return _table; }
            set { _table = value; }
        }

        public OrdersList Orders
        {
            get { return _orders; }
            set { _orders = value; }
        }

        public bool StepSequence
        {
            get { return _stepSequence; }
            set { _stepSequence = value; }
        }
    }

    public class CloseTableDataList : List<CloseTableData>
    {
        /// <summary>
        /// Replaces the first entry whose Table.Id matches and keeps its position, otherwise
        /// appends. For example, adding table 7 twice leaves one entry holding the second data.
        /// Null entries are skipped, but closeTableData.Table must be non-null.
        /// </summary>
        public void AddOnce(CloseTableData closeTableData)
        {
            int idx = -1;
            for (int i = 0; i < Count; i++)
            {
                if (this[i] != null && this[i].Table.Id == closeTableData.Table.Id)
                {
                    idx = i;
                    break;
                }
            }

            if (idx >= 0 && idx < Count)
            {
                this[idx] = closeTableData;
            }
            else
            {
                this.Add(closeTableData);
            }
        }

        /// <summary>
        /// Removes only the first entry with that Table.Id. Nothing happens when no entry matches.
        /// </summary>
        public void DeleteByTableId(int tableId)
		{
			for (int i = 0; i < this.Count; i++)
			{
				if (this[i] != null && this[i].Table.Id == tableId)
				{
					this.RemoveAt(i);
					break;
				}
			}
		}

		public CloseTableData GetByTableId(int tableId)
		{
			for (int i = 0; i < this.Count; i++)
			{
				if (this[i] != null && this[i].Table.Id == tableId)
				{
					return this[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Sets IdMovTav to 0 on every order and, recursively, on every linked order. It edits the
		/// orders in place and returns the same list, so afterwards Order.IsFromDB is false for all
		/// of them.
		/// </summary>
		public OrdersList ResetMovTavId(OrdersList orders)
		{
			for (int i = 0; i < orders.Count; i++)
			{
				orders[i].IdMovTav = 0;
				orders[i].LinkedOrders = ResetMovTavId(orders[i].LinkedOrders);
			}

			return orders;
		}
	}
}
