/*
 * Builds a receipt and sends it to a Bluetooth belt printer taken from the device's Bluetooth
 * service list. BluetoothServiceList must run first to pick the printer. Until then
 * BeltPrinterConnected is false and Print throws. Print creates a new job and keeps it in a field.
 * It fills the job with font, paper feed and text commands for a header, one line per order, the
 * total, the waiter and a timestamp, then sends it. PrintOutCurrentJob and CloseCurrentJob act on
 * that latest job. The device object also serves as the source of the Bluetooth services through
 * the Sol cast.
 */
using System;
using ORDERMAN.OmanDRV;
using Garverio.LaserSol.Metadata;

namespace Garverio.LaserSol
{
    public class BeltPrinterManager
    {
        /// <summary>
        /// Set by BluetoothServiceList to the first belt printer service found, and null until one
        /// is found.
        /// </summary>
        ORDERMAN.OmanDRV.Hermes.Bluetooth.IBeltPrinter _beltPrinter;
        /// <summary>
        /// Replaced on every Print call, so PrintOutCurrentJob and CloseCurrentJob only ever reach
        /// the newest job.
        /// </summary>
        ORDERMAN.OmanDRV.Hermes.Bluetooth.IBeltPrinterJob _beltPrinterJob;
        ORDERMAN.OmanDRV.Hermes.IHermesDevice _device;
        AppCore _appCore;

        public BeltPrinterManager(ORDERMAN.OmanDRV.Hermes.IHermesDevice device)
        {
            _device = device;
            // With "as", a Tag that is not an AppCore gives null instead of throwing.
            _appCore = _device.Tag as AppCore;
        }

        public bool BeltPrinterConnected => _beltPrinter != null;
        
        public void BluetoothServiceList()
        {
            // The first matching service wins. If none matches, _beltPrinter keeps whatever value
            // it already had.
            foreach (ORDERMAN.OmanDRV.Hermes.Bluetooth.IBTService item in Sol.Bluetooth.BTServices)
            {
                if (item is ORDERMAN.OmanDRV.Hermes.Bluetooth.IBeltPrinter)
                {
                    _beltPrinter = (ORDERMAN.OmanDRV.Hermes.Bluetooth.IBeltPrinter)item;
                    return;
                }
            }
        }
        
        public void Print(Table table, OrdersList orders, Waiter waiter, decimal billTotal, bool showBillRef, EventHandler<ORDERMAN.OmanDRV.Hermes.Bluetooth.BeltprinterEventArgs> onPrintCompleted)
        {
            if(!BeltPrinterConnected)
            {
                throw new Exception("No beltprinter connected");
            }

            _beltPrinterJob = _beltPrinter.CreateBeltPrinterJob();

            // The handler is attached before PrintOutJob sends the job at the end of this method.
            if (onPrintCompleted != null)
            {
                _beltPrinterJob.Completed += onPrintCompleted;
            }

            _beltPrinterJob.Commands.SelectFont(0, 0, ORDERMAN.OmanDRV.Hermes.Bluetooth.BeltPrinterFontSize.SIZE_3, ORDERMAN.OmanDRV.Hermes.Bluetooth.BeltPrinterFontSize.SIZE_5, ORDERMAN.OmanDRV.Hermes.Bluetooth.BeltPrinterFontRotation.NORMAL, 0x01);

            string tableDescription;
            if (showBillRef)
            {
                // Only an exactly empty bill reference falls back to the default, because null is
                // not compared here. For example, Description "12" with reference "B" gives "TAV
                // 12.B".
                string billRef = (table.CurrentBillRef != string.Empty) ? table.CurrentBillRef : AppDefinitions.DEF_MAIN_BILL_REF;
                tableDescription = String.Format("TAV {0}.{1}", table.Description, billRef);
            }
            else
            {
                tableDescription = String.Format("TAV {0}", table.Description);
            }
            _beltPrinterJob.Commands.PaperFeed(80);
            // tableDescription already begins with "TAV", so the header reads "TAV 12" or
            // "TAV 12.A".
            _beltPrinterJob.Commands.PrintText(tableDescription);

            _beltPrinterJob.Commands.PaperFeed(50);
            _beltPrinterJob.Commands.SelectFont(0, 0, ORDERMAN.OmanDRV.Hermes.Bluetooth.BeltPrinterFontSize.SIZE_2, ORDERMAN.OmanDRV.Hermes.Bluetooth.BeltPrinterFontSize.SIZE_2, ORDERMAN.OmanDRV.Hermes.Bluetooth.BeltPrinterFontRotation.NORMAL, 0x00);

            foreach (Order order in orders)
            {
                // Longer descriptions are cut to their first 20 characters. Shorter ones are
                // right-aligned in a 20-wide field by the format below.
                int maxDescriptionLength = 20;

                string itemDescription = order.Description;
                if (itemDescription.Length > maxDescriptionLength)
                {
                    itemDescription = itemDescription.Substring(0, maxDescriptionLength);
                }

                // Amount is cast to decimal so the product stays exact decimal money arithmetic.
                decimal itemTotal = order.Price * (decimal)order.Amount;
                // Columns are the amount left-aligned in 3 characters, the description
                // right-aligned in 20, and the total in current-culture currency right-aligned in
                // at least 6. For example, amount 2 at price 3.50 gives 7.00. Values wider than a
                // field widen it instead of being cut.
                string combinedData = String.Format("{0,-3} {1," + maxDescriptionLength.ToString() + "} {2,6:C}" + "\r", order.Amount, itemDescription, itemTotal);
                _beltPrinterJob.Commands.PrintText(combinedData);
            }
                        
            _beltPrinterJob.Commands.SelectFont(0, 0, ORDERMAN.OmanDRV.Hermes.Bluetooth.BeltPrinterFontSize.SIZE_3, ORDERMAN.OmanDRV.Hermes.Bluetooth.BeltPrinterFontSize.SIZE_5, ORDERMAN.OmanDRV.Hermes.Bluetooth.BeltPrinterFontRotation.NORMAL, 0x01);

            _beltPrinterJob.Commands.PaperFeed(50);
            // The total comes from the caller and is not recomputed from the order lines.
            _beltPrinterJob.Commands.PrintText(String.Format("TOTALE: {0:C}", billTotal));

            _beltPrinterJob.Commands.SelectFont(0, 0, ORDERMAN.OmanDRV.Hermes.Bluetooth.BeltPrinterFontSize.SIZE_3, ORDERMAN.OmanDRV.Hermes.Bluetooth.BeltPrinterFontSize.SIZE_3, ORDERMAN.OmanDRV.Hermes.Bluetooth.BeltPrinterFontRotation.NORMAL, 0x00);
            _beltPrinterJob.Commands.PrintText(String.Format("Cam.: {0} \r", waiter.Name));

            _beltPrinterJob.Commands.PaperFeed(50);

            _beltPrinterJob.Commands.SelectFont(0, 0, ORDERMAN.OmanDRV.Hermes.Bluetooth.BeltPrinterFontSize.SIZE_2, ORDERMAN.OmanDRV.Hermes.Bluetooth.BeltPrinterFontSize.SIZE_2, ORDERMAN.OmanDRV.Hermes.Bluetooth.BeltPrinterFontRotation.NORMAL, 0x00);
            _beltPrinterJob.Commands.PrintText(String.Format("{0:dd/MM/yyyy HH:mm:ss}", DateTime.Now));
            _beltPrinterJob.Commands.PaperFeed(90);

            // Sends the job at once. PrintOutCurrentJob can later call PrintOutJob on the same job
            // again.
            _beltPrinterJob.Commands.PrintOutJob();
        }

        public void PrintOutCurrentJob()
        {
            // Does nothing before the first Print call.
            if (_beltPrinterJob != null)
            {
                _beltPrinterJob.Commands.PrintOutJob();
            }
        }
        
        public void CloseCurrentJob()
        {
            if (_beltPrinterJob != null)
            {
                _beltPrinterJob.Close();
            }
        }
        
        /// <summary>
        /// Throws InvalidCastException if the device does not implement ISol. BluetoothServiceList
        /// depends on this cast.
        /// </summary>
        private ORDERMAN.OmanDRV.Hermes.ISol Sol => (ORDERMAN.OmanDRV.Hermes.ISol)_device;

        private void CreateBluetoothMacros()
        {
            // Returns quietly when no printer has been found.
            if (_beltPrinter == null)
            {
                return;
            }

            ORDERMAN.OmanDRV.Hermes.Bluetooth.IBeltPrinterMacro macro = _beltPrinter.CreateBeltPrinterMacro();

            macro.Commands.SelectFont(0, 0, ORDERMAN.OmanDRV.Hermes.Bluetooth.BeltPrinterFontSize.SIZE_3, ORDERMAN.OmanDRV.Hermes.Bluetooth.BeltPrinterFontSize.SIZE_5, ORDERMAN.OmanDRV.Hermes.Bluetooth.BeltPrinterFontRotation.NORMAL, 0x01);
            macro.Commands.PrintText("MACRO 1");
            macro.Commands.SelectFont(0, 0, ORDERMAN.OmanDRV.Hermes.Bluetooth.BeltPrinterFontSize.SIZE_2, ORDERMAN.OmanDRV.Hermes.Bluetooth.BeltPrinterFontSize.SIZE_2, ORDERMAN.OmanDRV.Hermes.Bluetooth.BeltPrinterFontRotation.NORMAL, 0x00);
            // The leading zeros do not change the value, so Write receives the int 1.
            macro.Write(001);

        }
    }
}
