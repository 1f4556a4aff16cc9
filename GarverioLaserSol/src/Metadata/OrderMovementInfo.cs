/*
 * Compares a stored movement (the Mov fields) with a pending command (the Com fields) for one
 * order line. It derives quantity and sequence deltas and reports whether anything changed.
 * Variation lines never yield a quantity or sequence delta.
 */
namespace Garverio.LaserSol.Metadata
{
	public class OrderMovementInfo : BaseObject
	{
		private int _movPlate;
		private double _movQuant;
		private double _comQuant;
		private int _movSeq;
		private int _comSeq;
		private string _movDesc;
		private string _comDesc;
		private decimal _comPrice;
		private string _comBillRef;
		private bool _comIsVar;

		public OrderMovementInfo(int movPlate, double movQuant, double comQuant, int movSeq, int comSeq, string movDesc, string comDesc, decimal comPrice, string comBillRef, bool comIsVar)
		{
			_movPlate = movPlate;
			_movQuant = movQuant;
			_comQuant = comQuant;
			_movSeq = movSeq;
			_comSeq = comSeq;
			_movDesc = movDesc;
			_comDesc = comDesc;
			_comPrice = comPrice;
			_comBillRef = comBillRef;
			_comIsVar = comIsVar;
		}

		public int MovPlate
		{
			get { return _movPlate; }
			set { _movPlate = value; }
		}

		public double MovQuant
		{
			get { return _movQuant; }
			set { _movQuant = value; }
		}

		public double ComQuant
		{
			get { return _comQuant; }
			set { _comQuant = value; }
		}

		public int MovSeq
		{
			get { return _movSeq; }
			set { _movSeq = value; }
		}

		public int ComSeq
		{
			get { return _comSeq; }
			set { _comSeq = value; }
		}

		public string MovDesc
		{
			get { return _movDesc; }
			set { _movDesc = value; }
		}

		public string ComDesc
		{
			get { return _comDesc; }
			set { _comDesc = value; }
		}

		public decimal ComPrice
		{
			get { return _comPrice; }
			set { _comPrice = value; }
		}

		public string ComBillRef
		{
			get { return _comBillRef; }
			set { _comBillRef = value; }
		}

		/// <summary>
		/// Returns the command quantity minus the stored quantity, so the result can be negative.
		/// For example, 2 stored and 3 commanded gives 1.
		/// </summary>
		public double GetComQuantDelta()
		{
			if (!_comIsVar)
			{
				return _comQuant - _movQuant;
			}

			return 0;
		}

		public bool ComIsVar
		{
			get { return _comIsVar; }
			set { _comIsVar = value; }
		}

		/// <summary>
		/// Negative differences are clamped to 0. Stored 3 and command 2 gives -1, which is
		/// returned as 0; stored 1 and command 3 gives 2.
		/// </summary>
		public int GetComSeqDelta()
		{
			int seqDelta = _comSeq - _movSeq;

            if (_comIsVar || seqDelta < 0)
			{
				seqDelta = 0;
			}

			return seqDelta;
		}

		/// <summary>
		/// A MovPlate of 0 or less always gives false. Otherwise, any of these counts as a change:
		/// a quantity or sequence delta, a price other than AppDefinitions.DEF_PRICE, or a
		/// different description.
		/// </summary>
		public bool IsComChanged()
		{
			return _movPlate > 0 && (GetComQuantDelta() != 0 || GetComSeqDelta() != 0 || _comPrice != AppDefinitions.DEF_PRICE || _comDesc != _movDesc);
		}
	}
}
