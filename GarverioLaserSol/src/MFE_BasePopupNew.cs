/*
 * Abstract base for popups, matching the base form: AppCore comes from the device's Tag, AppData
 * from AppCore, and the same registration flag is kept. PreviousForm holds the form to return to.
 */
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Data;
using ORDERMAN.OmanDRV.Hermes.Forms;
using Garverio.LaserSol;

namespace Garverio.LaserSol
{
    public abstract class MFE_BasePopupNew : PopupForm
    {
        #region Fields

        protected bool _eventHandlersRegistered = false;

        #endregion

        #region Constructors

        public MFE_BasePopupNew(IHermesDevice device)
            : base(device)
        {
            // AppCore is read in the constructor, so the device's Tag must already hold the
            // AppCore when a popup is created. The theme is set once here, not on each show.
            this.Theme = AppStatic.GetThemeDescription(AppCore.Theme);
        }

        #endregion

        #region Properties

        public AppCore AppCore
        {
            get { return (AppCore)this.Device.Tag; }
        }

        public AppData AppData
        {
            get { return this.AppCore.AppData; }
        }

        public ORDERMAN.OmanDRV.Hermes.Forms.Form PreviousForm { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Same contract as the base form: returns true only when the flag actually changes.
        /// </summary>
        protected virtual bool RegisterEventHandlers()
        {
            if (_eventHandlersRegistered)
            {
                return false;
            }

            _eventHandlersRegistered = true;

            return true;
        }

        protected virtual bool UnregisterEventHandlers()
        {
            if (!_eventHandlersRegistered)
            {
                return false;
            }

            _eventHandlersRegistered = false;

            return true;
        }

        #endregion
    }
}
