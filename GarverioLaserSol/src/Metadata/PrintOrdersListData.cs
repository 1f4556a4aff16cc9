/*
 * Bundles what a print request needs: the orders, the document type, the card info and a
 * destination ECR host id. All four are set together in the constructor and can be changed freely
 * afterward.
 */
using Garverio.Utils;

namespace Garverio.LaserSol.Metadata
{
	public class PrintOrdersListData : BaseObject
	{
		private OrdersList orders;
		private PrintDocumentType printType;
		private CardInfo cardInfo;
        private int ecrHostDestId;

		/// <summary>
		/// The orders list is stored by reference, so later changes to that list are seen through
		/// Orders.
		/// </summary>
		public PrintOrdersListData(OrdersList orders, PrintDocumentType printType, CardInfo cardInfo, int ecrHostDestId)
		{
			this.orders = orders;
			this.printType = printType;
			this.cardInfo = cardInfo;
            this.ecrHostDestId = ecrHostDestId;
		}

		public OrdersList Orders
		{
			get { return orders; }
			set { orders = value; }
		}

		public PrintDocumentType PrintType
		{
			get { return printType; }
			set { printType = value; }
		}

		public CardInfo CardInfo
		{
			get { return cardInfo; }
			set { cardInfo = value; }
		}

        public int ECRHostDestId
        {
            get { return ecrHostDestId; }
            set { ecrHostDestId = value; }
        }
	}
}
