/*
 * Holds category records, an ECR list parsed from a delimited string, and bill summary lines
 * grouped in nested dictionaries. The lookups scan linearly and return null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garverio.OLE.HotelAutomationWrap;

namespace Garverio.LaserSol.Metadata
{
	public class GeriCategoryData : BaseObject
	{
		private int _code;
		private int _maincatcode;
		private int _subcatcode;
		private string _description;
		private int _position;
		private bool _export;

		public GeriCategoryData(int code, int maincatcode, int subcatcode, string description, int position, bool export)
		{
			_code = code;
			_maincatcode = maincatcode;
			_subcatcode = subcatcode;
			_description = description;
			_position = position;
			_export = export;
		}

		public int Code
		{
			get { return _code; }
			set { _code = value; }
		}

		public int MainCatCode
		{
			get { return _maincatcode; }
			set { _maincatcode = value; }
		}

		public int SubCatCode
		{
			get { return _subcatcode; }
			set { _subcatcode = value; }
		}

		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		public int Position
		{
			get { return _position; }
			set { _position = value; }
		}

		public bool Export
		{
			get { return _export; }
			set { _export = value; }
		}
	}

	public class GeriCategoryList : List<GeriCategoryData>
	{
		/// <summary>
		/// Matches on Code and returns the first hit. Entries in the list must be non-null.
		/// </summary>
		public GeriCategoryData GetById(int categoryId)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i].Code == categoryId)
				{
					return this[i];
				}
			}

			return null;
		}
	}

	public class EthECRInfo : BaseObject
	{
		private int _id;
		private string _description;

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

		public EthECRInfo(int id, string description)
		{
			_id = id;
			_description = description;
		}
	}

	public class EthECRList : List<EthECRInfo>
	{
		public EthECRList(string sEthECRInfos)
		{
			LoadECRList(sEthECRInfos);
		}

		/// <summary>
		/// The string is split on '|' into records, and each record is split on '_'. Only records
		/// with exactly four fields are kept: field 0 becomes the id and field 1 the description,
		/// while fields 2 and 3 are not used. An id that fails to parse becomes 0. For
		/// "3_Bar_a_b|x", one entry (3, "Bar") is added and "x" is dropped. The argument must not
		/// be null, since Trim is called on it.
		/// </summary>
		private void LoadECRList(string sEthECRInfos)
		{
			if (sEthECRInfos.Trim() != "")
			{
				string[] ecrInfosTokens = sEthECRInfos.Split('|');

				for (int i = 0; i < ecrInfosTokens.Count(); i++)
				{
					string[] ecrInfo = ecrInfosTokens[i].Split('_');

					if (ecrInfo.Count() == 4)
					{
						int ecrId = 0;
						int.TryParse(ecrInfo[0], out ecrId);

						string ecrAlias = ecrInfo[1];

						Add(new EthECRInfo(ecrId, ecrAlias));
					}
				}
			}
		}
	}

	/// <summary>
	/// Each line starts with an empty SubLines list, so nested lines can be added without creating
	/// the list first.
	/// </summary>
	public class BillSummaryLine : BaseObject
	{
		private string _description;
		private double _amount;
		private List<BillSummaryLine> _subLines;


		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		public double Amount
		{
			get { return _amount; }
			set { _amount = value; }
		}

		public List<BillSummaryLine> SubLines
		{
			get { return _subLines; }
			set { _subLines = value; }
		}

		public BillSummaryLine(string description, double amount)
		{
			_description = description;
			_amount = amount;
			_subLines = new List<BillSummaryLine>();
		}
	}

	/// <summary>
	/// Maps an int key to a summary line. BillSummaryRefs adds a string key above it, giving two
	/// levels of lookup.
	/// </summary>
	public class BillSummaryGroups : Dictionary<int, BillSummaryLine>
	{

	}

	public class BillSummaryRefs : Dictionary<string, BillSummaryGroups>
	{
		public BillSummaryRefs()
		{

		}
	}

}
