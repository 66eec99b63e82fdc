using System.Windows.Forms;

namespace TalsaZa
{
    public partial class FrmGlobalSettings : Form
    {
        public FrmGlobalSettings()
        {
            InitializeComponent();
            this.StartPosition = FormStartPosition.CenterScreen;
        }
    }
}
