namespace SuperTetris {
    partial class Form1 {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.dpPanel1 = new System.Windows.Forms.Panel();
            this.SuspendLayout();
    
            this.dpPanel1.BackColor = System.Drawing.Color.DimGray;
            this.dpPanel1.ForeColor = System.Drawing.Color.DarkGray;
            this.dpPanel1.Location = new System.Drawing.Point(0, 0);
            this.dpPanel1.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.dpPanel1.Name = "dpPanel1";
            this.dpPanel1.Size = new System.Drawing.Size(1018, 744);
            this.dpPanel1.TabIndex = 0;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Red;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new System.Drawing.Size(1018, 744);
            this.Controls.Add(this.dpPanel1);

            this.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(128)))));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.Name = "Form1";
            this.Text = APP_CAPTION;
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Panel dpPanel1;
    }
}
