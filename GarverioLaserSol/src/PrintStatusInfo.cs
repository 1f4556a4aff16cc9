/*
 * Holds a print status made of a warning flag, an error flag and a message text. The constructor
 * clears all three through SetInfo, which sets them together. The properties read or change each
 * one on its own.
 */
namespace Garverio.LaserSol
{
    public class PrintStatusInfo
    {
        private bool _showWarning;
        private bool _showError;
        private string _statusInfo;

        public PrintStatusInfo()
        {
            SetInfo(false, false, "");
        }

        public void SetInfo(bool showWarning, bool showError, string statusInfo)
        {
            _showWarning = showWarning;
            _showError = showError;
            _statusInfo = statusInfo;
        }

        public bool ShowWarning
        {
            get => _showWarning;
            set => _showWarning = value;
        }

        public bool ShowError
        {
            get => _showError;
            set => _showError = value;
        }

        public string StatusInfo
        {
            get => _statusInfo;
            set => _statusInfo = value;
        }
    }
}
