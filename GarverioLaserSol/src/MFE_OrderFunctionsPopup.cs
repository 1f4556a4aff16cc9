/*
 * Lists the order functions from a record set in a popup above the bottom of the screen. Tapping a
 * row passes that row's OrderFunction tag to AppCore.ShowOrdersFormFunction, and the functions
 * button hides the popup. The rows are appended once in OnLoad, while size and position are
 * recalculated on every Shown.
 */
using Garverio.Utils;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garverio.LaserSol
{
    internal class MFE_OrderFunctionsPopup : MFE_BasePopupNew
    {
        private Button btnFunctions;
        private List lstOrderFunctions;

        #region ** constructors **

        public MFE_OrderFunctionsPopup(IHermesDevice device)
            : base(device)
        {
        }


        #endregion

        #region ** MFE_BaseForm override **

        protected override void OnLoad()
        {
            base.OnLoad();

            Shown += new EventHandler(MFE_OrderFunctionsPopup_Shown);

            // The rows are appended only here in OnLoad, so on later showings the list keeps the
            // rows it already has.
            lstOrderFunctions.Group.Append(AppData.RecordSets[AppDefinitions.RDF_ORDER_FUNCTIONS]);
            lstOrderFunctions.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(lstOrderFunctions_CellButtonClick);
            btnFunctions.Click += new EventHandler(btnFuntions_Click);
        }

        void btnFuntions_Click(object sender, EventArgs e)
        {
            Hide();
        }

        #endregion

        #region ** event handlers **

        void MFE_OrderFunctionsPopup_Shown(object sender, EventArgs e)
        {
            this.SetTheme(AppCore.Theme);

            // Each row is 25 high and the list is capped at 450, plus 36 for the rest of the
            // popup. For example, 8 rows give a list of 200, a form of 236 and Top 208, so the
            // bottom edge stays at 444.
            var lstHeight = Math.Min(450, 25 * lstOrderFunctions.Group.Count);
            this.Height = lstHeight + 36;
            lstOrderFunctions.Height = lstHeight;

            Top = 444 - this.Height;
        }

        void lstOrderFunctions_CellButtonClick(object sender, ListCellButtonClickEventArgs e)
        {
            // The row's Tag must hold an OrderFunction, or the cast throws.
            var function = (OrderFunction)e.Item.Tag;

            AppCore.ShowOrdersFormFunction(this, function);
        }

        #endregion

        #region ** private methods **

        protected override string GetResourceFormName()
        {
            return "MFE_OrderFunctionsPopup";
        }

        #endregion
    }
}
