namespace TalsaZa
{
    partial class FrmGlobalSettings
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
            ckbShowSecondaryScreen = new CheckBox();
            SuspendLayout();
            // 
            // ckbShowSecondaryScreen
            // 
            ckbShowSecondaryScreen.AutoSize = true;
            ckbShowSecondaryScreen.Location = new Point(52, 22);
            ckbShowSecondaryScreen.Name = "ckbShowSecondaryScreen";
            ckbShowSecondaryScreen.Size = new Size(75, 21);
            ckbShowSecondaryScreen.TabIndex = 0;
            ckbShowSecondaryScreen.Text = "开启客显";
            ckbShowSecondaryScreen.UseVisualStyleBackColor = true;
            // 
            // FrmGlobalSettings
            // 
            AutoScaleDimensions = new SizeF(7F, 17F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(698, 450);
            Controls.Add(ckbShowSecondaryScreen);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FrmGlobalSettings";
            ShowIcon = false;
            Text = "系统设置";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private CheckBox ckbShowSecondaryScreen;
    }
}
