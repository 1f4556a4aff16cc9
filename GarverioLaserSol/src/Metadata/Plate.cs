/*
 * Describes a plate as a node in a tree, with the node and father ids held by PlateNode, plus
 * catalog, menu, mixing, pricing and stock data. PlatesList finds plates by PlateId.
 * PlateMenuPoolSelectionItem records which plate was chosen from a menu pool.
 */
using System;
using System.Collections.Generic;

namespace Garverio.LaserSol.Metadata
{
	public class Plate : PlateNode
	{
		private int _plateId;
		private int _categoryId;
		private string _description;
		private string _shortDescription;
		private bool _isVariation;
		private int _defaultSeq;
		private bool _isMenu;
		private PlateMixMode _plateMixMode;
		private int _plateMixComps;
		private string _measurementUnit;
		private bool _askPrice;
		private double _standardStock;
		private double _currentStock;

		/// <summary>
		/// nodeId and father are passed to the PlateNode base. A shortDescription that is empty or
		/// only whitespace is replaced by description, so shortDescription must not be null.
		/// </summary>
		public Plate(int nodeId, int father, int plateId, int categoryId, string description, string shortDescription, bool variation, int defaultSeq, bool isMenu, PlateMixMode plateMixMode, int plateMixComps, string measurementUnit, bool askPrice, double standardStock, double currentStock)
			: base(nodeId, father)
		{
			_plateId = plateId;
			_categoryId = categoryId;
			_description = description;
			_shortDescription = shortDescription;
			if (_shortDescription.Trim() == "")
			{
				_shortDescription = description;
			}

			_isVariation = variation;
			_defaultSeq = defaultSeq;
			_isMenu = isMenu;
			_plateMixMode = plateMixMode;
			_plateMixComps = plateMixComps;
			_measurementUnit = measurementUnit;
			_askPrice = askPrice;
			_standardStock = standardStock;
			_currentStock = currentStock;
		}

		/// <summary>
		/// Reads and writes the _nodeId and _fatherId fields inherited from PlateNode.
		/// </summary>
		public int NodeId
		{
			get { return _nodeId; }
			set { _nodeId = value; }
		}

		public int FatherId
		{
			get { return _fatherId; }
			set { _fatherId = value; }
		}

		public int PlateId
		{
			get { return _plateId; }
			set { _plateId = value; }
		}

		public int CategoryId
		{
			get { return _categoryId; }
			set { _categoryId = value; }
		}

		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		/// <summary>
		/// Falls back to Description only when the stored value is exactly "". A whitespace value
		/// set later through the setter is returned as it is.
		/// </summary>
		public string ShortDescription
		{
			get
			{
				if (_shortDescription != "")
				{
					return _shortDescription;
				}

				return _description;
			}
			set { _shortDescription = value; }
		}

		public bool IsVariation
		{
			get { return _isVariation; }
			set { _isVariation = value; }
		}

		public int DefaultSeq
		{
			get { return _defaultSeq; }
			set { _defaultSeq = value; }
		}

		public bool IsMenu
		{
			get { return _isMenu; }
			set { _isMenu = value; }
		}

		public PlateMixMode PlateMixMode
		{
			get { return _plateMixMode; }
			set { _plateMixMode = value; }
		}

		public int PlateMixComps
		{
			get { return _plateMixComps; }
			set { _plateMixComps = value; }
		}

		/// <summary>
		/// A plate counts as a main mix only when its mode is not Unset and it has more than one
		/// component. Proportional with 1 component gives false.
		/// </summary>
		public bool IsMainPlateMix()
		{
			return _plateMixMode != PlateMixMode.Unset && _plateMixComps > 1;
		}

		public string MeasurementUnit
		{
			get { return _measurementUnit; }
			set { _measurementUnit = value; }
		}

		public bool AskPrice
		{
			get { return _askPrice; }
			set { _askPrice = value; }
		}

		/// <summary>
		/// Any non-empty measurement unit marks the plate as sold by weight. Null or "" does not.
		/// </summary>
		public bool IsWeigthSold()
		{
			return !String.IsNullOrEmpty(_measurementUnit);
		}

		public double StandardStock
		{
			get { return _standardStock; }
			set { _standardStock = value; }
		}

		public double CurrentStock
		{
			get { return _currentStock; }
			set { _currentStock = value; }
		}
	}

	public class PlatesList : List<Plate>
	{
		/// <summary>
		/// Matches on PlateId, not NodeId, and returns the first hit or null.
		/// </summary>
		public Plate GetPlateById(int id)
		{
			foreach (Plate plate in this)
			{
				if (plate.PlateId == id)
				{
					return plate;
				}
			}

			return null;
		}
	}

	public class PlateMenuPoolSelectionItem
	{
		public PlateMenuPoolSelectionItem(Plate menuPlate, int idPoolMenu)
		{
			MenuPlate = menuPlate;
			IdPoolMenu = idPoolMenu;
		}

		public Plate MenuPlate { get; private set; }
		public int IdPoolMenu { get; private set; }
		/// <summary>
		/// Left null by the constructor until a selection is assigned. MenuPlate and IdPoolMenu are
		/// fixed after construction.
		/// </summary>
		public Plate SelectedPlate { get; set; }
	}
}
