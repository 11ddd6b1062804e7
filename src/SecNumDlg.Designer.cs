namespace MobileFileManager
{
    partial class SecNumDlg
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btnOK = new System.Windows.Forms.Button();
            this.tbSecNum = new System.Windows.Forms.MaskedTextBox();
            this.lSecNum = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(218, 5);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(60, 20);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // tbSecNum
            // 
            this.tbSecNum.Location = new System.Drawing.Point(91, 6);
            this.tbSecNum.Mask = "99999999";
            this.tbSecNum.Name = "tbSecNum";
            this.tbSecNum.PasswordChar = '*';
            this.tbSecNum.Size = new System.Drawing.Size(60, 19);
            this.tbSecNum.TabIndex = 1;
            this.tbSecNum.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbSecNum_KeyDown);
            // 
            // lSecNum
            // 
            this.lSecNum.AutoSize = true;
            this.lSecNum.Location = new System.Drawing.Point(32, 9);
            this.lSecNum.Name = "lSecNum";
            this.lSecNum.Size = new System.Drawing.Size(53, 12);
            this.lSecNum.TabIndex = 2;
            this.lSecNum.Text = "暗証番号";
            // 
            // SecNumDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(290, 32);
            this.Controls.Add(this.tbSecNum);
            this.Controls.Add(this.lSecNum);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "SecNumDlg";
            this.Text = "暗証番号を入力してください";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.MaskedTextBox tbSecNum;
        private System.Windows.Forms.Label lSecNum;
    }
}
