using System.Windows.Forms;
using SynoFen.Properties;

namespace SynoFen
{
    // Shown when an interactive installation has finished; OK closes it.
    public partial class Form_FinishInst : Form
    {
        public Form_FinishInst()
        {
            InitializeComponent();
            this.label1.Text = Resources.String_InstallationFinish;
        }
    }
}
