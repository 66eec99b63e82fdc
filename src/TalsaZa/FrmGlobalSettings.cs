using System.Windows.Forms;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TalsaZa.Options;

namespace TalsaZa
{
    public partial class FrmGlobalSettings : Form
    {
        private readonly SystemSettingOptions config = default!;

        /// <summary>
        /// The handler is attached after Checked is set, so loading the saved value does not
        /// rewrite the file.
        /// </summary>
        public FrmGlobalSettings(IOptions<SystemSettingOptions> config) : this()
        {
            this.config = config.Value;
            ckbShowSecondaryScreen.Checked = this.config.ShowSecondaryScreen;
            ckbShowSecondaryScreen.CheckedChanged += ckbShowSecondaryScreen_CheckedChanged;
        }

        public FrmGlobalSettings()
        {
            InitializeComponent();
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        private void ckbShowSecondaryScreen_CheckedChanged(object? sender, EventArgs e)
        {
            config.ShowSecondaryScreen = ckbShowSecondaryScreen.Checked;
            // The relative path resolves against the current directory, the same Config folder
            // Program reads at the next start.
            File.WriteAllText(@"Config/SystemSettingOptions.json", JObject.FromObject(config).ToString(Formatting.Indented));
        }
    }
}
