/*
 * Holds one card's data: transponder id, card type, customer name, charge limits, credit,
 * discount, price list and record id. The parameterless constructor sets defaults through Reset.
 * The copy constructor gives the copy its own TransponderId object, filled from the source's
 * Bytes.
 */
using System;

namespace Garverio.LaserSol.Metadata
{
	public class CardInfo
	{
		#region Constructor

		public CardInfo()
		{
			Reset();
		}
		public CardInfo(CardInfo cardInfo)
		{
			this.TransponderId = new TransponderId();
			this.TransponderId.Bytes = cardInfo.TransponderId.Bytes;

			this.CardType = cardInfo.CardType;
			CustomerName = cardInfo.CustomerName;
			MaxCharge = cardInfo.MaxCharge;
			AvailableCredit = cardInfo.AvailableCredit;
			Discount = cardInfo.Discount;
			PriceListId = cardInfo.PriceListId;
			MinCharge = cardInfo.MinCharge;
			RecordId = cardInfo.RecordId;
		}
		#endregion

		#region Properties

		public TransponderId TransponderId { get; set; }
		public CardType CardType { get; set; }
		public String CustomerName { get; set; }
		public decimal MaxCharge { get; set; }
		public decimal AvailableCredit { get; set; }
		public decimal Discount { get; set; }
		public int PriceListId { get; set; }
		public decimal MinCharge { get; set; }
		public int RecordId { get; set; }
		#endregion

		#region Internal Functions

		internal void Reset()
		{
			// Reset creates a TransponderId only when none exists, so later calls reuse the
			// existing object and clear it through its own Reset.
			if (this.TransponderId == null)
			{
				this.TransponderId = new TransponderId();
			}
			this.TransponderId.Reset();

			this.CardType = CardType.Unknown;
			CustomerName = String.Empty;
			MaxCharge = 0;
			AvailableCredit = 0;
			Discount = 0;
			PriceListId = 0;
			MinCharge = 0;
			RecordId = 0;
		}
		#endregion
	}
}
