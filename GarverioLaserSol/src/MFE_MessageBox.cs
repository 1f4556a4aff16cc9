/*
 * Shows a message with a title, an icon and one or two buttons, then reports which button was
 * pressed through an optional callback. ShowMessage saves the caller's state and callback in
 * fields, fills in the controls and shows the form. OnLoad attaches a Shown handler, and that
 * handler attaches the button handlers. A click removes those handlers, hides the form and then
 * passes Ok or Cancel, together with the saved state, to the callback. Because state and callback
 * live in fields, each ShowMessage call replaces the ones from the call before.
 */
using Garverio.Utils;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using System;

namespace Garverio.LaserSol
{
    internal class MFE_MessageBox : MFE_BaseForm
    {
        /// <summary>
        /// Callers receive the box itself, the button result, the state object given to
        /// ShowMessage, and the click's event args.
        /// </summary>
        public delegate void MessageBoxCallback(object sender, CustomMessageBoxDialogResult dialogResult, object state, EventArgs e);

        /// <summary>
        /// Opaque caller data that is handed back unchanged through the callback; the form never
        /// reads it.
        /// </summary>
        private object _state;

        private Button btnTitle;
        private Button btnConfirm;
        private Button btnCancel;
        private PaintTouch imgBox;
        private Label lblMessage;

        /// <summary>
        /// ShowMessage assigns this field rather than adding to it, so only the most recent
        /// caller's callback can fire.
        /// </summary>
        private event MessageBoxCallback _callback;

        #region ** accessors **

        public object State
        {
            get { return _state; }
            set { _state = value; }
        }

        #endregion

        #region ** constructors **

        public MFE_MessageBox(IHermesDevice device)
            : base(device)
        {
        }

        #endregion

        #region ** MFE_BaseForm override **

        protected override void OnLoad()
        {
            base.OnLoad();

            Shown += new EventHandler(MFE_MessageBox_Shown);
        }

        /// <summary>
        /// The theme and the button handlers are applied on every showing, not only once at load.
        /// </summary>
        void MFE_MessageBox_Shown(object sender, EventArgs e)
        {
            this.SetTheme(AppCore.Theme);
            RegisterEventHandlers();
        }

        #endregion

        #region ** event handlers **

        private void RegisterEventHandlers()
        {
            // When the base class returns false, no button handlers are attached, and a click will
            // neither hide the box nor run the callback.
            if (!base.RegisterEventHandlers())
                return;

            btnConfirm.Click += new EventHandler(btnConfirm_Click);
            btnCancel.Click += new EventHandler(btnCancel_Click);
        }

        private void UnregisterEventHandlers()
        {
            if (!base.UnregisterEventHandlers())
                return;

            // A new delegate instance still removes the earlier one, because delegates compare
            // equal by target and method.
            btnConfirm.Click -= new EventHandler(btnConfirm_Click);
            btnCancel.Click -= new EventHandler(btnCancel_Click);
        }

        #endregion

        #region ** properties **

        internal void ShowMessage(string message, CustomMessageBoxType type, CustomMessageBoxButtons buttons)
        {
            // Uses the defaults: no state, wrapped text and no callback.
            ShowMessage(message, type, buttons, null, true, null);
        }

        internal void ShowMessage(string message, CustomMessageBoxType type, CustomMessageBoxButtons buttons, object state)
        {
            ShowMessage(message, type, buttons, state, true, null);
        }

        internal void ShowMessage(string message, CustomMessageBoxType type, CustomMessageBoxButtons buttons, object state, bool wrapText, MessageBoxCallback callback)
        {
            _state = state;
            // This is cleared first, so a call without a callback cannot fire the previous
            // caller's callback.
            _callback = null;
            if (callback != null)
                _callback = callback;

            // Set form data
            btnTitle.SetText(StringManager.Instance.GetStringID(type.GetDescription()));

            // The text is wrapped to AppDefinitions.MSGBOX_MAX_LINE_CHARS before it is passed to
            // GetStringID.
            if (wrapText)
                message = StringsUtils.WrapText(message, AppDefinitions.MSGBOX_MAX_LINE_CHARS);

            lblMessage.SetText(StringManager.Instance.GetStringID(message));

            SetupButtons(buttons);

            imgBox.Clear();
            // The icon index comes from the message type and is drawn in a 128x128 area at the
            // origin.
            imgBox.DrawImage(Device.Resources.Images[(int)AppStatic.GetMessageBoxIcon(type)], 0, 0, 128, 128);

            // Show the form
            Show();
            this.BringToFront();
        }

        private void SetupButtons(CustomMessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case CustomMessageBoxButtons.OkCancel:
                    // Layout changes only when the current Cancel visibility differs, so repeated
                    // calls with the same buttons leave the geometry as it is.
                    if (btnCancel.Visible)
                        return;

                    btnCancel.Visible = true;
                    // With two buttons, Confirm takes the right half (136 to 272). With one
                    // button, it spans the full 272 width starting at 0.
                    btnConfirm.Left = 136;
                    btnConfirm.Width = 136;
                    break;
                case CustomMessageBoxButtons.Ok:
                    if (!btnCancel.Visible)
                        return;

                    btnCancel.Visible = false;
                    btnConfirm.Left = 0;
                    btnConfirm.Width = 272;
                    break;
                default:
                    // Any other enum value throws before Show, so the box is never displayed.
                    throw new Exception(string.Format("unknown CustomMessageBoxButtons: {0}", buttons));
            }
        }

        private void DoCallback(CustomMessageBoxDialogResult dialogResult, EventArgs e)
        {
            // Without a callback, a click only hides the box.
            if (_callback != null)
                _callback(this, dialogResult, _state, e);
        }

        #endregion

        #region ** private methods **

        protected override string GetResourceFormName()
        {
            return "MFE_MessageBox";
        }

        #endregion

        #region ** events handlers **

        void btnCancel_Click(object sender, EventArgs e)
        {
            // Handlers are removed and the box is hidden before the callback runs. The callback
            // therefore finds the box closed and may call ShowMessage again.
            UnregisterEventHandlers();
            Hide();

            DoCallback(CustomMessageBoxDialogResult.Cancel, e);
        }

        void btnConfirm_Click(object sender, EventArgs e)
        {
            UnregisterEventHandlers();
            Hide();

            DoCallback(CustomMessageBoxDialogResult.Ok, e);
        }

        #endregion
    }
}
