using System.Windows.Forms;

namespace MobileFileManager
{
    public partial class AboutForm : Form
    {
        public AboutForm()
        {
            InitializeComponent();

            //アセンブリ情報を表示
            lProduct.Text = Application.ProductName;
            lVersion.Text = "Version " + Application.ProductVersion;
            lCopyright.Text = ((System.Reflection.AssemblyCopyrightAttribute)System.Attribute.GetCustomAttribute(
                typeof(AboutForm).Assembly, typeof(System.Reflection.AssemblyCopyrightAttribute))).Copyright;
        }
    }
}
