namespace MiviVan.UI
{
    partial class Sidepane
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
            this.btnWriteToXml = new System.Windows.Forms.Button();
            this.btnRewrite = new System.Windows.Forms.Button();
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.SuspendLayout();
            // 
            // btnWriteToXml
            // 
            this.btnWriteToXml.Location = new System.Drawing.Point(30, 68);
            this.btnWriteToXml.Name = "btnWriteToXml";
            this.btnWriteToXml.Size = new System.Drawing.Size(152, 23);
            this.btnWriteToXml.TabIndex = 0;
            this.btnWriteToXml.Text = "Write to XML";
            this.btnWriteToXml.UseVisualStyleBackColor = true;
            this.btnWriteToXml.Visible = false;
            this.btnWriteToXml.Click += new System.EventHandler(this.BtnWriteTo_Click);
            // 
            // btnRewrite
            // 
            this.btnRewrite.Location = new System.Drawing.Point(30, 110);
            this.btnRewrite.Name = "btnRewrite";
            this.btnRewrite.Size = new System.Drawing.Size(135, 23);
            this.btnRewrite.TabIndex = 1;
            this.btnRewrite.Text = "Write from XML";
            this.btnRewrite.UseVisualStyleBackColor = true;
            this.btnRewrite.Visible = false;
            this.btnRewrite.Click += new System.EventHandler(this.BtnRead_Click);
            // 
            // elementHost1
            // 
            this.elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost1.Location = new System.Drawing.Point(0, 0);
            this.elementHost1.Margin = new System.Windows.Forms.Padding(4);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(322, 1200);
            this.elementHost1.TabIndex = 3;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Child = null;
            // 
            // Sidepane
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.elementHost1);
            this.Controls.Add(this.btnRewrite);
            this.Controls.Add(this.btnWriteToXml);
            this.Name = "Sidepane";
            this.Size = new System.Drawing.Size(322, 1200);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button btnWriteToXml;
        private System.Windows.Forms.Button btnRewrite;
        private System.Windows.Forms.Integration.ElementHost elementHost1;
    }
}
