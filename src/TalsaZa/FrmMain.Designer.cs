namespace TalsaZa
{
    partial class FrmMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
            webMain = new Microsoft.Web.WebView2.WinForms.WebView2();
            picSplash = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)webMain).BeginInit();
            ((System.ComponentModel.ISupportInitialize)picSplash).BeginInit();
            SuspendLayout();
            // 
            // webMain
            // 
            webMain.AllowExternalDrop = true;
            webMain.CreationProperties = null;
            webMain.DefaultBackgroundColor = Color.White;
            webMain.Dock = DockStyle.Fill;
            webMain.Location = new Point(0, 0);
            webMain.Margin = new Padding(0);
            webMain.Name = "webMain";
            webMain.Size = new Size(720, 450);
            webMain.TabIndex = 0;
            webMain.ZoomFactor = 1D;
            webMain.NavigationCompleted += webMain_NavigationCompleted;
            webMain.WebMessageReceived += webMain_WebMessageReceived;
            // 
            // picSplash
            // 
            picSplash.Image = (Image)resources.GetObject("splash");
            picSplash.Location = new Point(0, 0);
            picSplash.Name = "picSplash";
            picSplash.Size = new Size(720, 450);
            picSplash.SizeMode = PictureBoxSizeMode.Zoom;
            picSplash.TabIndex = 1;
            picSplash.TabStop = false;
            // 
            // FrmMain
            // 
            AutoScaleDimensions = new SizeF(7F, 17F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(720, 450);
            Controls.Add(picSplash);
            Controls.Add(webMain);
            Name = "FrmMain";
            ShowIcon = false;
            Text = "数据加载中...";
            FormClosing += FrmMain_FormClosing;
            Load += FrmMain_Load;
            ((System.ComponentModel.ISupportInitialize)webMain).EndInit();
            ((System.ComponentModel.ISupportInitialize)picSplash).EndInit();
            ResumeLayout(false);
        }

        #endregion

        private Microsoft.Web.WebView2.WinForms.WebView2 webMain;
        private PictureBox picSplash;
    }
}
