namespace Downloader
{
    partial class Main
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label labelPrompt;
        private System.Windows.Forms.Label nwError1;
        private System.Windows.Forms.Label nwError2;
        private System.Windows.Forms.Button deleteDir;
        private System.Windows.Forms.PictureBox pictureBox1;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Main));
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.labelPrompt = new System.Windows.Forms.Label();
            this.nwError1 = new System.Windows.Forms.Label();
            this.nwError2 = new System.Windows.Forms.Label();
            this.deleteDir = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(21, 19);
            this.progressBar.MarqueeAnimationSpeed = 0;
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(258, 16);
            this.progressBar.TabIndex = 0;
            this.progressBar.Visible = false;
            // 
            // labelPrompt
            // 
            this.labelPrompt.ForeColor = System.Drawing.Color.White;
            this.labelPrompt.Location = new System.Drawing.Point(19, 38);
            this.labelPrompt.Name = "labelPrompt";
            this.labelPrompt.Size = new System.Drawing.Size(260, 28);
            this.labelPrompt.TabIndex = 1;
            this.labelPrompt.Text = "ダウンロード中 ...";
            this.labelPrompt.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelPrompt.Visible = false;
            // 
            // nwError1
            // 
            this.nwError1.AutoSize = true;
            this.nwError1.BackColor = System.Drawing.Color.Transparent;
            this.nwError1.Location = new System.Drawing.Point(80, 13);
            this.nwError1.Name = "nwError1";
            this.nwError1.Size = new System.Drawing.Size(234, 12);
            this.nwError1.TabIndex = 2;
            this.nwError1.Text = "お使いのパソコンがネットワークに接続できません。";
            this.nwError1.Visible = false;
            // 
            // nwError2
            // 
            this.nwError2.AutoSize = true;
            this.nwError2.Location = new System.Drawing.Point(80, 35);
            this.nwError2.Name = "nwError2";
            this.nwError2.Size = new System.Drawing.Size(303, 12);
            this.nwError2.TabIndex = 3;
            this.nwError2.Text = "OS のネットワークの設定やプロキシーの設定をご確認願います。";
            this.nwError2.Visible = false;
            // 
            // deleteDir
            // 
            this.deleteDir.BackColor = System.Drawing.Color.FromArgb(23, 162, 184);
            this.deleteDir.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.deleteDir.ForeColor = System.Drawing.Color.White;
            this.deleteDir.Location = new System.Drawing.Point(338, 52);
            this.deleteDir.Name = "deleteDir";
            this.deleteDir.Size = new System.Drawing.Size(56, 33);
            this.deleteDir.TabIndex = 5;
            this.deleteDir.Text = "OK";
            this.deleteDir.UseVisualStyleBackColor = false;
            this.deleteDir.Click += new System.EventHandler(this.deletedir_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.SystemColors.Control;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(12, 14);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(50, 54);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 6;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Visible = false;
            // 
            // Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(300, 78);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.deleteDir);
            this.Controls.Add(this.nwError2);
            this.Controls.Add(this.nwError1);
            this.Controls.Add(this.labelPrompt);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Main";
            this.Opacity = 0.5D;
            this.Padding = new System.Windows.Forms.Padding(18, 18, 18, 18);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Downloader";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Main_FormClosing);
            this.Load += new System.EventHandler(this.Main_Load);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Main_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Main_MouseMove);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
