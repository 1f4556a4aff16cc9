/*
 * Pairs a price list id with its description. PriceLists.GetPriceListById returns the first list
 * with that id, or null when none matches.
 */
using System.Collections.Generic;

namespace Garverio.LaserSol.Metadata
{
	public class PriceList : BaseObject
	{
		private int _id;
		private string _description;

		public PriceList(int id, string description)
		{
			_id = id;
			_description = description;
		}

		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}

		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}
	}

	public class PriceLists : List<PriceList>
	{
		public PriceList GetPriceListById(int id)
		{
			foreach (PriceList priceList in this)
			{
				if (priceList.Id == id)
				{
					return priceList;
				}
			}

			return null;
		}
	}
}
