using System;
using System.Reflection;
using System.Windows.Forms;

namespace MobileFileManager
{
    public partial class AboutForm : Form
    {
        public AboutForm()
        {
            // Must run first so the labels exist before their text is set.
            InitializeComponent();

            //アセンブリ情報を表示
            Assembly asm = typeof(AboutForm).Assembly;
            lProduct.Text = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyProductAttribute))).Product;
            lVersion.Text = "Version " + asm.GetName().Version.ToString();
            lCopyright.Text = ((AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyCopyrightAttribute))).Copyright;
        }
    }
}
