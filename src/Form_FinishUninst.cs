using System.Windows.Forms;
using SynoFen.Properties;

namespace SynoFen
{
    // Shown when an interactive uninstallation has finished; OK closes it.
    public partial class Form_FinishUninst : Form
    {
        public Form_FinishUninst()
        {
            InitializeComponent();
            this.label1.Text = Resources.String_UninstallationFinish;
        }
    }
}
