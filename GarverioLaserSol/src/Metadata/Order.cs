/*
 * Models an order line that keeps both its current amount, description, sequence and price and a
 * second copy of each as loaded from the database, so IsChanged can report edits. An order can
 * hold linked orders for plate menus, forming a tree. OrdersList is the list type used at every
 * level of that tree.
 */
using System;
using System.Collections.Generic;

namespace Garverio.LaserSol.Metadata
{
	public class BaseOrder : BaseObject
	{

	}
	public class Order : BaseOrder
	{
		private Plate _plate;
		private double _amountDB;
		private double _amount;
		private string _descriptionDB;
		private string _description;
		private string _modifier;
		private int _idmovtav;
		private int _sequence;
		private int _sequenceDB;
		private int _idMovMenu;
		private int _idPoolMenu;
		private string _imgData;
		private int _idMainPMix;
		private int _idMainMovTav;
		private decimal _price;
		private decimal _priceDB;
		private string _billRef;
		private bool _noPrint;

		//PlateMenu
		private OrdersList _linkedOrders;

		/// <summary>
		/// The DB copies start as an empty description, AppDefinitions.DEF_PRICE, amount 0 and
		/// sequence 0, not as the passed values. Callers loading from the database must set them
		/// afterward. Otherwise IsChanged reports true whenever a current value differs from these
		/// defaults. LinkedOrders starts empty.
		/// </summary>
		public Order(Plate plate, string description, double amount, string modifier, int idmovtav, int sequence, int idMovMenu, int idPoolMenu, string imgData, int idMainPMix, int idMainMovTav, decimal price, string billRef, bool noPrint)
		{
			_descriptionDB = String.Empty;
			_priceDB = AppDefinitions.DEF_PRICE;
			_amountDB = 0;
			_sequenceDB = 0;

			_plate = plate;
			_description = description;
			_amount = amount;
			_modifier = modifier;
			_idmovtav = idmovtav;
			_sequence = sequence;
			_idMovMenu = idMovMenu;
			_idPoolMenu = idPoolMenu;
			_imgData = imgData;
			_idMainPMix = idMainPMix;
			_idMainMovTav = idMainMovTav;
			_price = price;
			_billRef = billRef;
			_noPrint = noPrint;

			//PlateMenu
			_linkedOrders = new OrdersList();
		}

		public decimal PriceDB
		{
			get { return _priceDB; }
			set { _priceDB = value; }
		}

		public bool NoPrint
		{
			get { return _noPrint; }
			set { _noPrint = value; }
		}

		public string DescriptionDB
		{
			get { return _descriptionDB; }
			set { _descriptionDB = value; }
		}

		public int SequenceDB
		{
			get { return _sequenceDB; }
			set { _sequenceDB = value; }
		}

		public double AmountDB
		{
			get { return _amountDB; }
			set { _amountDB = value; }
		}

		public Plate Plate
		{
			get { return _plate; }
			set { _plate = value; }
		}

		public double Amount
		{
			get { return _amount; }
			set { _amount = value; }
		}

		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		public string Modifier
		{
			get { return _modifier; }
			set { _modifier = value; }
		}

		public int IdMovTav
		{
			get { return _idmovtav; }
			set { _idmovtav = value; }
		}

		public int Sequence
		{
			get { return _sequence; }
			set { _sequence = value; }
		}

		public int IdMovMenu
		{
			get { return _idMovMenu; }
			set { _idMovMenu = value; }
		}

		public int IdPoolMenu
		{
			get { return _idPoolMenu; }
			set { _idPoolMenu = value; }
		}

		public string ImgData
		{
			get { return _imgData; }
			set { _imgData = value; }
		}

		public int IdMainPMix
		{
			get { return _idMainPMix; }
			set { _idMainPMix = value; }
		}

		public int IdMainMovTav
		{
			get { return _idMainMovTav; }
			set { _idMainMovTav = value; }
		}

		public decimal Price
		{
			get { return _price; }
			set { _price = value; }
		}

		//PlateMenu
		public OrdersList LinkedOrders
		{
			get { return _linkedOrders; }
			set { _linkedOrders = value; }
		}

		public void AddLinkedOrder(Order order)
		{
			_linkedOrders.Add(order);
		}

		public string BillRef
		{
			get { return _billRef; }
			set { _billRef = value; }
		}

		/// <summary>
		/// True when any of amount, description, sequence or price differs from its DB copy.
		/// Amounts are doubles compared exactly, and strings are compared by value. For example,
		/// Amount 2 with AmountDB 2, equal text, equal sequence and Price equal to PriceDB gives
		/// false.
		/// </summary>
		public bool IsChanged
		{
			get { return _amount != _amountDB ||
									 _description != _descriptionDB ||
									 _sequence != _sequenceDB ||
									 _priceDB != _price; }
		}

		/// <summary>
		/// Any IdMovTav above zero counts as stored. CloseTableDataList.ResetMovTavId sets it to 0,
		/// so those orders then read as new.
		/// </summary>
		public bool IsFromDB
		{
			get { return _idmovtav > 0; }
		}
	}

	public class OrdersList : List<Order>
	{
		/// <summary>
		/// Adds the same Order references in their order, without copying them or removing
		/// duplicates.
		/// </summary>
		public void AppendOrders(OrdersList orders)
		{
			for (int i = 0; i < orders.Count; i++)
			{
				this.Add(orders[i]);
			}
		}
	}
}
