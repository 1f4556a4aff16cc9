/*
 * Abstract base for full-screen forms. It exposes the AppCore stored in the device's Tag, and that
 * AppCore's AppData, and keeps a flag for event-handler registration.
 */
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using ORDERMAN.OmanDRV.Hermes.Resources;

namespace Garverio.LaserSol
{
    public abstract class MFE_BaseForm : Form
    {
        #region Fields

       protected bool _eventHandlersRegistered = false;

        #endregion

        #region Constructors

        public MFE_BaseForm(IHermesDevice device)
            : base(device)
        {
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

        #endregion

        #region Methods

        /// <summary>
        /// Sets the flag and returns true only on a real change, and false when already registered,
        /// so overrides can use the result to attach handlers only once.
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

        /// <summary>
        /// Mirror of RegisterEventHandlers: returns true only when the flag was set and is now
        /// cleared.
        /// </summary>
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
