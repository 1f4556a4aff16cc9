/*
 * Gives read-only access to one bill line, each property forwarding to a field of a
 * Hotel.LineaConto COM object under an English name. ContoObj.GetLineAt builds it, passing in the
 * line it read by index.
 */
using System.Runtime.InteropServices;

namespace Garverio.OLE.HotelAutomationWrap
{
    /// <summary>
    /// A view over one bill line. Each getter reads the COM object at the time it is called, not a
    /// copy.
    /// </summary>
    public class OrderLine : BaseOLEObject
    {
        /// <summary>
        /// Set once by the constructor and nulled only by the finalizer.
        /// </summary>
        Hotel.LineaConto _haLineaConto;

        /// <summary>
        /// No null check is made; a null line makes every getter throw NullReferenceException.
        /// </summary>
        public OrderLine(Hotel.LineaConto haLineaConto)
        {
            this._haLineaConto = haLineaConto;
        }

        public string Card
        {
            get { return this._haLineaConto.Card; }
        }

        public string Description
        {
            get { return this._haLineaConto.descrizione; }
        }

        public int Id
        {
            get { return this._haLineaConto.Id; }
        }

        public int IdLinkedMov
        {
            get { return this._haLineaConto.IdMovColleg; }
        }

        public bool IsCompPMix
        {
            get { return this._haLineaConto.IsCompPMix; }
        }

        public bool NoDiscount
        {
            get { return this._haLineaConto.NoSconto; }
        }

        public bool NoService
        {
            get { return this._haLineaConto.NoServizio; }
        }

        public int PlateId
        {
            get { return this._haLineaConto.Piatto; }
        }

        public decimal Price
        {
            get { return this._haLineaConto.Prezzo; }
        }
        /// <summary>
        /// Amount reads Quant, a double, so fractional quantities come through, while Price is a
        /// decimal.
        /// </summary>
        public double Amount
        {
            get { return this._haLineaConto.Quant; }
        }

        public string RefBill
        {
            get { return this._haLineaConto.RifConto; }
        }

        public string MeasurementUnit
        {
            get { return this._haLineaConto.UnMis; }
        }

        /// <summary>
        /// The finalizer releases the line reference obtained from ContoObj.GetLineAt.
        /// </summary>
        ~OrderLine()
        {
            // There is no Close here, so the reference lives until this finalizer runs at a time
            // the garbage collector chooses.
            if (this._haLineaConto != null && Marshal.IsComObject(this._haLineaConto))
                Marshal.ReleaseComObject(this._haLineaConto);

            this._haLineaConto = null;
        }
    }
}
