namespace SolutionsFrameworkService.ELRITRA.Views
{
    partial class ExitPrompt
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lblQuestion = new System.Windows.Forms.Label();
            this.btnExit = new SolutionsFrameworkService.ELRITRA.Controls.HPButton();
            this.btnBackground = new SolutionsFrameworkService.ELRITRA.Controls.HPButton();
            this.btnCancel = new SolutionsFrameworkService.ELRITRA.Controls.HPButton();
            this.SuspendLayout();
            // 
            // lblQuestion
            // 
            this.lblQuestion.Font = new System.Drawing.Font("HP Simplified", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblQuestion.Location = new System.Drawing.Point(15, 15);
            this.lblQuestion.Name = "lblQuestion";
            this.lblQuestion.Size = new System.Drawing.Size(420, 60);
            this.lblQuestion.TabIndex = 0;
            this.lblQuestion.Text = "Downloads are still in progress. Exit and cancel them, or keep downloading in the background?";
            // 
            // btnExit
            // 
            this.btnExit.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.btnExit.Font = new System.Drawing.Font("HP Simplified", 9.75F, System.Drawing.FontStyle.Bold);
            this.btnExit.IsRedButton = true;
            this.btnExit.Location = new System.Drawing.Point(15, 85);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(100, 27);
            this.btnExit.TabIndex = 1;
            this.btnExit.Text = "Exit";
            // 
            // btnBackground
            // 
            this.btnBackground.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btnBackground.Location = new System.Drawing.Point(125, 85);
            this.btnBackground.Name = "btnBackground";
            this.btnBackground.Size = new System.Drawing.Size(190, 27);
            this.btnBackground.TabIndex = 2;
            this.btnBackground.Text = "Keep downloading";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(325, 85);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(110, 27);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            // 
            // ExitPrompt
            // 
            this.AcceptButton = this.btnBackground;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(450, 127);
            this.Controls.Add(this.lblQuestion);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.btnBackground);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExitPrompt";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lblQuestion;
        private SolutionsFrameworkService.ELRITRA.Controls.HPButton btnExit;
        private SolutionsFrameworkService.ELRITRA.Controls.HPButton btnBackground;
        private SolutionsFrameworkService.ELRITRA.Controls.HPButton btnCancel;
    }
}
