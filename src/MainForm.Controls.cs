/*
 * Declares the control fields of MainForm, a form derived from MTAPIForm. InitializeComponent
 * creates and lays them out, and the form's event handlers drive them. tvFolder and lvFile keep
 * fetched file lists in their node and item Tags, and tsslStatus shows transfer progress.
 */
using System.Windows.Forms;

namespace MobileFileManager
{
    public partial class MainForm : MTAPIForm
    {
        private System.Windows.Forms.Panel pTop;
        private System.Windows.Forms.StatusStrip ssStatus;
        /// <summary>
        /// Masked to at most eight digits and shown as asterisks. Its text is the PIN that later
        /// operations reuse without asking again.
        /// </summary>
        private System.Windows.Forms.MaskedTextBox tbSecNum;
        private System.Windows.Forms.Label lSecNum;
        private System.Windows.Forms.SplitContainer scPanel;
        private System.Windows.Forms.TreeView tvFolder;
        private System.Windows.Forms.ListView lvFile;
        private System.Windows.Forms.ColumnHeader chFileName;
        private System.Windows.Forms.ColumnHeader chSize;
        private System.Windows.Forms.ColumnHeader chProtect;
        private System.Windows.Forms.ToolStripStatusLabel tsslStatus;
        private System.Windows.Forms.Button btnDelete;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.Button btnConnect;
        private System.Windows.Forms.ColumnHeader chTitle;
        private System.Windows.Forms.ColumnHeader chUpdate;
        private System.Windows.Forms.ColumnHeader chCreate;
        private System.Windows.Forms.ImageList ilIcon;
        private System.Windows.Forms.Panel pLink;
        private System.Windows.Forms.Button btnAbout;
    }
}
