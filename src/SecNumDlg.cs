/*
 * Asks for an optional code of up to eight digits, shown as asterisks. Pressing Return in the box
 * clicks OK, which ends a ShowDialog call with DialogResult.OK.
 */
using System.Windows.Forms;

namespace MobileFileManager
{
    public partial class SecNumDlg : Form
    {
        public SecNumDlg()
        {
            InitializeComponent();
        }

        public string GetSecNum()
        {
            if (tbSecNum.Text == "")
            {
                return "0000";
            }
            else
            {
                return tbSecNum.Text;
            }
        }

        private void tbSecNum_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                btnOK.PerformClick();
            }
        }
    }
}
