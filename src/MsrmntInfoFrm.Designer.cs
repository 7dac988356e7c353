namespace cyreLor
{
    partial class MsrmntInfoFrm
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
            this.meInfo = new DevExpress.XtraEditors.MemoEdit();
            ((System.ComponentModel.ISupportInitialize)(this.pcDialog)).BeginInit();
            this.pcDialog.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.meInfo.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // pcDialog
            // 
            this.pcDialog.Size = new System.Drawing.Size(300, 43);
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(-88, 8);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(11, 8);
            // 
            // ttcCommon
            // 
            this.ttcCommon.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(161)));
            this.ttcCommon.Appearance.Options.UseFont = true;
            // 
            // meInfo
            // 
            this.meInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.meInfo.Location = new System.Drawing.Point(0, 0);
            this.meInfo.Name = "meInfo";
            this.meInfo.Properties.ReadOnly = true;
            this.meInfo.Size = new System.Drawing.Size(300, 251);
            this.meInfo.TabIndex = 2;
            // 
            // MsrmntInfoFrm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(300, 294);
            this.Controls.Add(this.meInfo);
            this.Name = "MsrmntInfoFrm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MsrmntInfoFrm_FormClosing);
            this.Load += new System.EventHandler(this.MsrmntInfoFrm_Load);
            this.Controls.SetChildIndex(this.pcDialog, 0);
            this.Controls.SetChildIndex(this.meInfo, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pcDialog)).EndInit();
            this.pcDialog.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.meInfo.Properties)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private DevExpress.XtraEditors.MemoEdit meInfo;
    }
}
