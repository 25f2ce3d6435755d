namespace SolutionsFrameworkService.ELRITRA.Views
{
    partial class frmFeedback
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
            this.optYes = new System.Windows.Forms.RadioButton();
            this.optNo = new System.Windows.Forms.RadioButton();
            this.optUnsure = new System.Windows.Forms.RadioButton();
            this.lblComments = new System.Windows.Forms.Label();
            this.txtComments = new System.Windows.Forms.TextBox();
            this.btnSubmit = new SolutionsFrameworkService.ELRITRA.Controls.HPButton();
            this.SuspendLayout();
            // 
            // lblQuestion
            // 
            this.lblQuestion.AutoSize = true;
            this.lblQuestion.Font = new System.Drawing.Font("HP Simplified", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblQuestion.Location = new System.Drawing.Point(15, 15);
            this.lblQuestion.Name = "lblQuestion";
            this.lblQuestion.Size = new System.Drawing.Size(360, 20);
            this.lblQuestion.TabIndex = 0;
            this.lblQuestion.Text = "Did the Download and Install Assistant help you?";
            // 
            // optYes
            // 
            this.optYes.AutoSize = true;
            this.optYes.Location = new System.Drawing.Point(20, 45);
            this.optYes.Name = "optYes";
            this.optYes.Size = new System.Drawing.Size(80, 17);
            this.optYes.TabIndex = 1;
            this.optYes.Text = "Yes";
            // 
            // optNo
            // 
            this.optNo.AutoSize = true;
            this.optNo.Location = new System.Drawing.Point(120, 45);
            this.optNo.Name = "optNo";
            this.optNo.Size = new System.Drawing.Size(80, 17);
            this.optNo.TabIndex = 2;
            this.optNo.Text = "No";
            // 
            // optUnsure
            // 
            this.optUnsure.AutoSize = true;
            this.optUnsure.Location = new System.Drawing.Point(220, 45);
            this.optUnsure.Name = "optUnsure";
            this.optUnsure.Size = new System.Drawing.Size(80, 17);
            this.optUnsure.TabIndex = 3;
            this.optUnsure.Text = "Not sure";
            // 
            // lblComments
            // 
            this.lblComments.AutoSize = true;
            this.lblComments.Location = new System.Drawing.Point(15, 75);
            this.lblComments.Name = "lblComments";
            this.lblComments.Size = new System.Drawing.Size(110, 13);
            this.lblComments.TabIndex = 4;
            this.lblComments.Text = "Comments (optional):";
            // 
            // txtComments
            // 
            this.txtComments.Location = new System.Drawing.Point(18, 95);
            this.txtComments.Multiline = true;
            this.txtComments.Name = "txtComments";
            this.txtComments.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtComments.Size = new System.Drawing.Size(400, 80);
            this.txtComments.TabIndex = 5;
            // 
            // btnSubmit
            // 
            this.btnSubmit.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnSubmit.Font = new System.Drawing.Font("HP Simplified", 9.75F, System.Drawing.FontStyle.Bold);
            this.btnSubmit.IsRedButton = true;
            this.btnSubmit.Location = new System.Drawing.Point(298, 188);
            this.btnSubmit.Name = "btnSubmit";
            this.btnSubmit.Size = new System.Drawing.Size(120, 27);
            this.btnSubmit.TabIndex = 6;
            this.btnSubmit.Text = "Submit";
            // 
            // frmFeedback
            // 
            this.AcceptButton = this.btnSubmit;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(436, 230);
            this.Controls.Add(this.lblQuestion);
            this.Controls.Add(this.optYes);
            this.Controls.Add(this.optNo);
            this.Controls.Add(this.optUnsure);
            this.Controls.Add(this.lblComments);
            this.Controls.Add(this.txtComments);
            this.Controls.Add(this.btnSubmit);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmFeedback";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblQuestion;
        internal System.Windows.Forms.RadioButton optYes;
        internal System.Windows.Forms.RadioButton optNo;
        internal System.Windows.Forms.RadioButton optUnsure;
        private System.Windows.Forms.Label lblComments;
        internal System.Windows.Forms.TextBox txtComments;
        private SolutionsFrameworkService.ELRITRA.Controls.HPButton btnSubmit;
    }
}
