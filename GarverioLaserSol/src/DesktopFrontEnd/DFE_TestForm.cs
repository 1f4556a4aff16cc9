/*
 * Collects settings for two test runs (name, device serial, order limit, test count), a wait
 * between tests in seconds and a print flag. The caller reads them through the properties after
 * the dialog returns OK.
 */
using System;
using System.Windows.Forms;

namespace Garverio.LaserSol.DesktopFrontEnd
{
    public partial class DFE_TestForm : Form
    {
        public DFE_TestForm()
        {
            InitializeComponent();
        }

        public string WaiterName1 { get { return txtWaiterName1.Text.Trim(); } }
        /// <summary>
        /// Each integer property parses the box text on every read, so empty or non-numeric text
        /// throws FormatException in the caller.
        /// </summary>
        public int DeviceSerial1 { get { return Convert.ToInt32(txtDeviceSNR1.Text); } }
        public int MaxOrdersCount1 { get { return Convert.ToInt32(txtMaxOrdersCount1.Text); } }
        public int TestCount1 { get { return Convert.ToInt32(txtTestCount1.Text); } }
        
        public string WaiterName2 { get { return txtWaiterName2.Text.Trim(); } }
        public int DeviceSerial2 { get { return Convert.ToInt32(txtDeviceSNR2.Text); } }
        public int MaxOrdersCount2 { get { return Convert.ToInt32(txtMaxOrdersCount2.Text); } }
        public int TestCount2 { get { return Convert.ToInt32(txtTestCount2.Text); } }
        public int WaitSeconds { get { return Convert.ToInt32(txtWaitTest.Text); } }

        public bool Print { get { return chkPrint.Checked; } }

        private void btnStartTest_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes a form shown with ShowDialog and returns OK.
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }
    }
}
