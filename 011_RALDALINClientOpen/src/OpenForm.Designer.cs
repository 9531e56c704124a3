using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RALDALIN.ClientOpen
{
	public partial class OpenForm : Form
	{
		private System.ComponentModel.IContainer components = null;

		private Button button1;
		private LinkLabel linkLocalUrl;
		private Label label1;
		private Label label2;
		private LinkLabel linkLanUrl;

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager (typeof(OpenForm));
			this.button1 = new System.Windows.Forms.Button();
			this.linkLocalUrl = new System.Windows.Forms.LinkLabel();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.linkLanUrl = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();

			this.button1.Location = new System.Drawing.Point(48, 107);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(308, 38);
			this.button1.TabIndex = 0;
			this.button1.Text = "前往管理端";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);

			this.linkLocalUrl.AutoSize = true;
			this.linkLocalUrl.Location = new System.Drawing.Point(137, 33);
			this.linkLocalUrl.Name = "linkLocalUrl";
			this.linkLocalUrl.Size = new System.Drawing.Size(131, 12);
			this.linkLocalUrl.TabIndex = 1;
			this.linkLocalUrl.TabStop = true;
			this.linkLocalUrl.Text = "http://127.0.0.1:8080";
			this.linkLocalUrl.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLocalUrl_LinkClicked);

			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(48, 33);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(83, 12);
			this.label1.TabIndex = 2;
			this.label1.Text = "本机访问地址:";

			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(37, 73);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(95, 12);
			this.label2.TabIndex = 3;
			this.label2.Text = "局域网访问地址:";

			this.linkLanUrl.AutoSize = true;
			this.linkLanUrl.Location = new System.Drawing.Point(138, 73);
			this.linkLanUrl.Name = "linkLanUrl";
			this.linkLanUrl.Size = new System.Drawing.Size(131, 12);
			this.linkLanUrl.TabIndex = 4;
			this.linkLanUrl.TabStop = true;
			this.linkLanUrl.Text = "http://127.0.0.1:8080";
			this.linkLanUrl.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLanUrl_LinkClicked);

			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(429, 168);
			this.Controls.Add(this.linkLanUrl);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.linkLocalUrl);
			this.Controls.Add(this.button1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OpenForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "打开全程通管理端";
			this.Load += new System.EventHandler(this.OpenForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
