/*
 * Turns a table's orders into a bill through the hotel automation OLE objects, then prints and
 * confirms it. PrintBill opens a bill object for the table and fills its header from the waiter's
 * destination, the ECR host and the host date. It reconciles the bill's lines against the exploded
 * orders, then adds service, card discount and card minimum-charge lines before printing and
 * confirming. The table status passed by reference is the only result: Empty when the totals
 * already matched (unless a preconto later marks it Busy), Busy otherwise, and Busy whenever an
 * exception escapes. Every failure is logged and rethrown, and the bill object is destroyed and
 * the table unlocked on every exit.
 */
using Garverio.OLE;
using Garverio.OLE.HotelAutomationWrap;
using Garverio.LaserSol.Metadata;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Windows.Forms;

namespace Garverio.LaserSol
{
    /// <summary>
    /// Holds no fields and its constructor does nothing, so all work happens inside PrintBill.
    /// </summary>
    public class PrintManager
    {
        public PrintManager()
        {
            
        }
        /// <summary>
        /// Same as the full overload with forceUnlock false, so the table is unlocked only at the
        /// end and not before opening the bill.
        /// </summary>
        public void PrintBill(HotelAutomationObj haObj, Table table, Waiter waiter, OrdersList orders, PrintDocumentType printType, CardInfo cardInfo, int ecrHostDestid, ref TableStatus tableStatus)
        {
            PrintBill(haObj, table, waiter, orders, printType, cardInfo, ecrHostDestid, ref tableStatus, false);
        }
        /// <summary>
        /// ecrHostDestid is applied only when it is 2 or more, otherwise the bill keeps EcrHostDest
        /// 0. tableStatus is written on every path, including failures.
        /// </summary>
        public void PrintBill(HotelAutomationObj haObj, Table table, Waiter waiter, OrdersList orders, PrintDocumentType printType, CardInfo cardInfo, int ecrHostDestid, ref TableStatus tableStatus, bool forceUnlock)
        {
            // Starting at Busy means an exception thrown before the totals are compared still
            // leaves the table reported as busy.
            tableStatus = TableStatus.Busy;
            // With forceUnlock the table is unlocked before the bill is opened, in addition to the
            // unlock in the finally block.
            if (forceUnlock)
                haObj.UnlockTable(table.Id, false);

            ContoObj conto = new ContoObj(haObj);
            try
            {
                // Counters start at zero, and EcrHostDest at 0, the value it keeps when
                // ecrHostDestid is below 2.
                conto.TableId = table.Id;
                conto.InvoiceCount = 0;
                conto.ProformaCount = 0;
                conto.ReceiptCount = 0;
                conto.TillReceiptCount = 0;
                conto.EcrHostDest = 0;

                // A card counts only when its transponder's half-byte encoding is nonzero; the
                // same test later chooses card payment over cash.
                if ((cardInfo != null) && (cardInfo.TransponderId.GetHalfByteEncoding() != 0))
                    conto.Card = cardInfo.RecordId.ToString();

                int destinationId = 0;
                try
                {
                    // Reads the waiter's first destination from ANAGRAF, with the waiter id
                    // concatenated into the SQL text.
                    GenericOLEQuery query = new GenericOLEQuery(haObj, "SELECT a.DESTINAZ1 FROM ANAGRAF a WHERE a.ID = " + waiter.Id.ToString());
                    try
                    {
                        query.Open();
                        query.First();

                        destinationId = query.GetFieldValue("DESTINAZ1", 0);
                    }
                    finally
                    {
                        // The query object is finalized even if Open, First or the field read
                        // throws.
                        OLEUtils.FinalizeOLEObject(query);
                    }
                }
                catch (Exception ex)
                {
                    // Each step logs and rethrows a new exception whose message is prefixed with
                    // the step name; the outer catch then logs it again with the table id.
                    AppStatic.LogManager.Add("Lettura destinazioni: " + ex.Message);
                    throw new Exception("Lettura destinazioni: " + ex.Message);
                }

                try
                {
                    // A destination of 0 or less leaves the bill's own destination unchanged.
                    if (destinationId > 0)
                        conto.Destination = destinationId;

                    if (ecrHostDestid >= 2)
                        conto.EcrHostDest = ecrHostDestid;

                    conto.DocDate = haObj.GetCurrentDate();
                }
                catch (Exception ex)
                {
                    AppStatic.LogManager.Add("Lettura informazioni conto: " + ex.Message);
                    throw new Exception("Lettura informazioni conto: " + ex.Message);
                }

                // Totals the exploded orders, the same list whose IdMovTav values are matched to
                // bill line ids below.
                double ordersAmount = 0;
                OrdersList explodedOrders = AppStatic.ExplodeOrders(orders);
                for (int ii = 0; ii < explodedOrders.Count; ii++)
                    ordersAmount += explodedOrders[ii].Amount;

                double contoAmount = 0;
                // The count is read once and reused as the starting index of the reconciliation
                // loop.
                int contoCount = conto.LinesCount;
                for (int ii = 0; ii < contoCount; ii++)
                {
                    try
                    {
                        OrderLine line = conto.GetLineAt(ii);
                        contoAmount += line.Amount;
                    }
                    catch (Exception ex)
                    {
                        AppStatic.LogManager.Add("Lettura linea conto (" + ii.ToString() + "): " + ex.Message);
                        throw new Exception("Lettura linea conto (" + ii.ToString() + "): " + ex.Message);
                    }
                }

                // The bill is brought in line with the orders only when the two totals differ.
                // When they match, its lines are left as they are and the table is reported Empty.
                // The sums are compared at the three decimals of a quantity.
                if (Math.Round(ordersAmount, 3) != Math.Round(contoAmount, 3))
                {
                    tableStatus = TableStatus.Busy;

                    // Aggiorno le righe esistenti e rimuovo quelle eliminate
                    for (int ii = contoCount - 1; ii >= 0; ii--)
                    {
                        try
                        {
                            bool found = false;
                            for (int jj = 0; jj < explodedOrders.Count; jj++)
                            {
                                OrderLine line = conto.GetLineAt(ii);
                                // A bill line whose Id equals an order's IdMovTav takes that
                                // order's amount, the first match winning; a line with no matching
                                // order is removed, and orders without a bill line are not added
                                // here.
                                if (explodedOrders[jj].IdMovTav == line.Id)
                                {
                                    conto.EditLineAt(ii, explodedOrders[jj].Amount);
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                                conto.RemoveLineAt(ii);
                        }
                        catch (Exception ex)
                        {
                            AppStatic.LogManager.Add("Lettura e preparazione linee (indice: " + ii.ToString() + "): " + ex.Message);
                            throw new Exception("Lettura e preparazione linee (indice: " + ii.ToString() + "): " + ex.Message);
                        }
                    }
                }
                else
                    tableStatus = TableStatus.Empty;

                // An empty bill is neither printed nor confirmed, and the table keeps the status
                // set above.
                if (conto.LinesCount > 0)
                {
                    // PC and PC_BT map to the same proforma type as PR; they differ afterwards in
                    // NoPrint, in Confirm locking and in the table status update.
                    string oleDocumentDescription = printType.GetOleDocumentDescription();
                    if (oleDocumentDescription == AppDefinitions.PRINT_TYPE_RF)
                        conto.DocType = GeriDocumentType.tdRicevuta;
                    else if ((oleDocumentDescription == AppDefinitions.PRINT_TYPE_PR) || (oleDocumentDescription == AppDefinitions.PRINT_TYPE_PR_BT))
                        conto.DocType = GeriDocumentType.tdProforma;
                    else if ((oleDocumentDescription == AppDefinitions.PRINT_TYPE_SC) || (oleDocumentDescription == AppDefinitions.PRINT_TYPE_SC_AND_PC_BT))
                        conto.DocType = GeriDocumentType.tdCassaElettronica;
                    else if ((oleDocumentDescription == AppDefinitions.PRINT_TYPE_PC) || (oleDocumentDescription == AppDefinitions.PRINT_TYPE_PC_BT))
                        conto.DocType = GeriDocumentType.tdProforma;
                    else
                    {
                        // An unknown description stops the call before any line is added or
                        // anything printed.
                        AppStatic.LogManager.Add("Documento sconosciuto, " + conto.DocType.ToString());
                        throw new Exception("Documento sconosciuto, " + conto.DocType.ToString());
                    }

                    decimal serviceCharge = 0;
                    try
                    {
                        // Reads the table's service percentage from TAVOLI by its code.
                        GenericOLEQuery query = new GenericOLEQuery(haObj, "SELECT t.SERVIZIO FROM TAVOLI t WHERE (t.CODICE = " + table.Id.ToString() + ")");
                        try
                        {
                            query.Open();
                            query.First();

                            serviceCharge = query.GetFieldValue("SERVIZIO", Decimal.Zero);
                        }
                        finally
                        {
                            OLEUtils.FinalizeOLEObject(query);
                        }
                    }
                    catch (Exception ex)
                    {
                        AppStatic.LogManager.Add("Lettura informazioni servizio: " + ex.Message);
                        throw new Exception("Lettura informazioni servizio: " + ex.Message);
                    }

                    // The service line is a percentage of BillTotal read before any card line.
                    // Example: BillTotal 80 and SERVIZIO 10 add a line of 80 * 10 / 100 = 8.
                    if (serviceCharge > decimal.Zero)
                        conto.AddLine(0, -1, string.Format("Servizio: {0}%", serviceCharge), 1, conto.BillTotal * serviceCharge / 100, 0, false, "");

                    conto.SuspendedAmount = decimal.Zero;
                    if ((cardInfo != null) && (cardInfo.TransponderId.GetHalfByteEncoding() != 0))
                    {
                        if (cardInfo.Discount > 0)
                        {
                            // The discount is a negative amount taken from BillTotal as read after
                            // the service line was added.
                            decimal discountAmount = -conto.BillTotal * (cardInfo.Discount / 100);
                            conto.AddLine(0, -1, string.Format("Sconto card: {0}%", cardInfo.Discount), 1, discountAmount, 0, false, "");
                        }

                        // Tops the bill up to the card's minimum charge. Example: MinCharge 30 and
                        // BillTotal 22 add a line of 30 - 22 = 8.
                        if (cardInfo.MinCharge > conto.BillTotal)
                            conto.AddLine(0, -1, "Servizio card", 1, cardInfo.MinCharge - conto.BillTotal, 0, false, "");

                        // A card bill is charged in full to the card with nothing paid directly;
                        // without a card the whole total counts as paid.
                        conto.PaidAmount = decimal.Zero;
                        conto.CardAmount = conto.BillTotal;
                    }
                    else
                    {
                        conto.PaidAmount = conto.BillTotal;
                        conto.CardAmount = decimal.Zero;
                    }

                    // The Bluetooth variants of preconto and proforma are registered without
                    // printing, which the log lines below call Registrazione.
                    conto.NoPrint = (printType == PrintDocumentType.PrecontoBT) || (printType == PrintDocumentType.ProformaBT);
                    try
                    {
                        conto.Print();
                    }
                    catch (Exception ex)
                    {
                        AppStatic.LogManager.Add("Conto.Stampa: " + ex.Message);
                        throw new Exception("Conto.Stampa: " + ex.Message);
                    }

                    // Only preconto documents are confirmed without locking; every other type
                    // passes true to Confirm.
                    bool lockOnConfirm = (printType != PrintDocumentType.Preconto) && (printType != PrintDocumentType.PrecontoBT);
                    try
                    {
                        conto.Confirm(lockOnConfirm);
                    }
                    catch (Exception ex)
                    {
                        AppStatic.LogManager.Add("Conto.Conferma: " + ex.Message);
                        throw new Exception("Conto.Conferma: " + ex.Message);
                    }

                    if (oleDocumentDescription == AppDefinitions.PRINT_TYPE_RF)
                        AppStatic.LogManager.Add("Richiesta stampa della Ricevuta Fiscale per il tavolo {0}.", table.Id);
                    else if ((oleDocumentDescription == AppDefinitions.PRINT_TYPE_PR) || (oleDocumentDescription == AppDefinitions.PRINT_TYPE_PR_BT))
                    {
                        if (printType == PrintDocumentType.ProformaBT)
                            AppStatic.LogManager.Add("Registrazione Proforma per il tavolo {0}.", table.Id);
                        else
                            AppStatic.LogManager.Add("Richiesta stampa della Proforma per il tavolo {0}.", table.Id);
                    }
                    else if ((oleDocumentDescription == AppDefinitions.PRINT_TYPE_PC) || (oleDocumentDescription == AppDefinitions.PRINT_TYPE_PC_BT))
                    {
                        if (printType == PrintDocumentType.PrecontoBT)
                            AppStatic.LogManager.Add("Registrazione Preconto per il tavolo {0}.", table.Id);
                        else
                            AppStatic.LogManager.Add("Richiesta stampa del Preconto per il tavolo {0}.", table.Id);

                        // After a preconto the table's STATO is set to 1 and the status forced to
                        // Busy, even when the totals matched above.
                        try
                        {
                            ExecuteOLEQuery query = new ExecuteOLEQuery(haObj, "UPDATE TAVOLI SET STATO = 1 WHERE CODICE = " + table.Id.ToString());
                            try
                            {
                                query.Execute();
                            }
                            finally
                            {
                                OLEUtils.FinalizeOLEObject(query);
                            }
                        }
                        catch (Exception ex)
                        {
                            AppStatic.LogManager.Add("Aggiornamento stato: " + ex.Message);
                            throw new Exception("Aggiornamento stato: " + ex.Message);
                        }
                        tableStatus = TableStatus.Busy;
                    }
                    else if ((oleDocumentDescription == AppDefinitions.PRINT_TYPE_SC) || (oleDocumentDescription == AppDefinitions.PRINT_TYPE_SC_AND_PC_BT))
                    {
                        // The combined type logs the Bluetooth preconto request and then the
                        // receipt request.
                        if (oleDocumentDescription == AppDefinitions.PRINT_TYPE_SC_AND_PC_BT)
                            AppStatic.LogManager.Add("Richiesta stampa del Preconto per il tavolo {0} su stampante Bluetooth.", table.Id);
                        AppStatic.LogManager.Add("Richiesta stampa dello Scontrino Fiscale per il tavolo {0}.", table.Id);
                    }
                    else
                    {
                        tableStatus = TableStatus.Busy;
                        AppStatic.LogManager.Add(string.Format("Tipo di stampa non riconosciuto. {0}", oleDocumentDescription));
                        throw new Exception(string.Format("Tipo di stampa non riconosciuto. {0}", oleDocumentDescription));
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the failure with the table id, forces Busy and rethrows the same exception
                // with its stack intact.
                AppStatic.LogManager.Add("Stampa conto tavolo {0}. [{1}] ", table.Id, ex.Message);
                tableStatus = TableStatus.Busy;
                throw;
            }
            finally
            {
                // Runs on success and failure alike: the bill object is destroyed before the table
                // is unlocked.
                OLEUtils.DestroyBillOleObject(conto);
                haObj.UnlockTable(table.Id, false);
            }
        }
    }
}
