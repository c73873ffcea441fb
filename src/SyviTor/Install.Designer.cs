namespace SyviTor
{
    partial class Install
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
            this.lblWebsite = new System.Windows.Forms.Label();
            this.cmbWebsite = new System.Windows.Forms.ComboBox();
            this.rbInstallasjon = new System.Windows.Forms.RadioButton();
            this.rbOppgradering = new System.Windows.Forms.RadioButton();
            this.lblAppName = new System.Windows.Forms.Label();
            this.cmbAppName = new System.Windows.Forms.ComboBox();
            this.lblAppPool = new System.Windows.Forms.Label();
            this.cmbAppPool = new System.Windows.Forms.ComboBox();
            this.lblServer = new System.Windows.Forms.Label();
            this.txtServer = new System.Windows.Forms.TextBox();
            this.lblPort = new System.Windows.Forms.Label();
            this.txtPort = new System.Windows.Forms.TextBox();
            this.lblTimeout = new System.Windows.Forms.Label();
            this.txtTimeout = new System.Windows.Forms.TextBox();
            this.chkForce = new System.Windows.Forms.CheckBox();
            this.btnStart = new System.Windows.Forms.Button();
            this.txtOutput = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // lblWebsite
            // 
            this.lblWebsite.Location = new System.Drawing.Point(12, 15);
            this.lblWebsite.Name = "lblWebsite";
            this.lblWebsite.Size = new System.Drawing.Size(120, 20);
            this.lblWebsite.Text = "Website";
            // 
            // cmbWebsite
            // 
            this.cmbWebsite.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbWebsite.Location = new System.Drawing.Point(140, 12);
            this.cmbWebsite.Name = "cmbWebsite";
            this.cmbWebsite.Size = new System.Drawing.Size(260, 21);
            this.cmbWebsite.SelectedIndexChanged += new System.EventHandler(this.OppdaterValg);
            // 
            // rbInstallasjon
            // 
            this.rbInstallasjon.Checked = true;
            this.rbInstallasjon.Location = new System.Drawing.Point(140, 42);
            this.rbInstallasjon.Name = "rbInstallasjon";
            this.rbInstallasjon.Size = new System.Drawing.Size(110, 20);
            this.rbInstallasjon.Text = "Installasjon";
            // 
            // rbOppgradering
            // 
            this.rbOppgradering.Location = new System.Drawing.Point(260, 42);
            this.rbOppgradering.Name = "rbOppgradering";
            this.rbOppgradering.Size = new System.Drawing.Size(120, 20);
            this.rbOppgradering.Text = "Oppgradering";
            this.rbOppgradering.CheckedChanged += new System.EventHandler(this.OppdaterValg);
            // 
            // lblAppName
            // 
            this.lblAppName.Location = new System.Drawing.Point(12, 75);
            this.lblAppName.Name = "lblAppName";
            this.lblAppName.Size = new System.Drawing.Size(120, 20);
            this.lblAppName.Text = "WebApp navn";
            // 
            // cmbAppName
            // 
            this.cmbAppName.Location = new System.Drawing.Point(140, 72);
            this.cmbAppName.Name = "cmbAppName";
            this.cmbAppName.Size = new System.Drawing.Size(260, 21);
            // 
            // lblAppPool
            // 
            this.lblAppPool.Location = new System.Drawing.Point(12, 105);
            this.lblAppPool.Name = "lblAppPool";
            this.lblAppPool.Size = new System.Drawing.Size(120, 20);
            this.lblAppPool.Text = "Application pool";
            // 
            // cmbAppPool
            // 
            this.cmbAppPool.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAppPool.Location = new System.Drawing.Point(140, 102);
            this.cmbAppPool.Name = "cmbAppPool";
            this.cmbAppPool.Size = new System.Drawing.Size(260, 21);
            // 
            // lblServer
            // 
            this.lblServer.Location = new System.Drawing.Point(12, 135);
            this.lblServer.Name = "lblServer";
            this.lblServer.Size = new System.Drawing.Size(120, 20);
            this.lblServer.Text = "Server adresse";
            // 
            // txtServer
            // 
            this.txtServer.Location = new System.Drawing.Point(140, 132);
            this.txtServer.Name = "txtServer";
            this.txtServer.Size = new System.Drawing.Size(260, 20);
            // 
            // lblPort
            // 
            this.lblPort.Location = new System.Drawing.Point(12, 165);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(120, 20);
            this.lblPort.Text = "Server port";
            // 
            // txtPort
            // 
            this.txtPort.Location = new System.Drawing.Point(140, 162);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new System.Drawing.Size(80, 20);
            // 
            // lblTimeout
            // 
            this.lblTimeout.Location = new System.Drawing.Point(12, 195);
            this.lblTimeout.Name = "lblTimeout";
            this.lblTimeout.Size = new System.Drawing.Size(120, 20);
            this.lblTimeout.Text = "Tidsavbrudd";
            // 
            // txtTimeout
            // 
            this.txtTimeout.Location = new System.Drawing.Point(140, 192);
            this.txtTimeout.Name = "txtTimeout";
            this.txtTimeout.Size = new System.Drawing.Size(80, 20);
            this.txtTimeout.Text = "30";
            // 
            // chkForce
            // 
            this.chkForce.Location = new System.Drawing.Point(140, 222);
            this.chkForce.Name = "chkForce";
            this.chkForce.Size = new System.Drawing.Size(200, 20);
            this.chkForce.Text = "Tving oppgradering";
            // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(140, 252);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(100, 25);
            this.btnStart.Text = "Start";
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // txtOutput
            // 
            this.txtOutput.Location = new System.Drawing.Point(12, 290);
            this.txtOutput.Multiline = true;
            this.txtOutput.Name = "txtOutput";
            this.txtOutput.ReadOnly = true;
            this.txtOutput.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtOutput.Size = new System.Drawing.Size(388, 160);
            // 
            // Install
            // 
            this.ClientSize = new System.Drawing.Size(412, 462);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.lblWebsite, this.cmbWebsite, this.rbInstallasjon, this.rbOppgradering,
            this.lblAppName, this.cmbAppName, this.lblAppPool, this.cmbAppPool,
            this.lblServer, this.txtServer, this.lblPort, this.txtPort,
            this.lblTimeout, this.txtTimeout, this.chkForce, this.btnStart, this.txtOutput});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "Install";
            this.Text = "SyviTor - Melrefen Ute";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblWebsite;
        private System.Windows.Forms.ComboBox cmbWebsite;
        private System.Windows.Forms.RadioButton rbInstallasjon;
        private System.Windows.Forms.RadioButton rbOppgradering;
        private System.Windows.Forms.Label lblAppName;
        private System.Windows.Forms.ComboBox cmbAppName;
        private System.Windows.Forms.Label lblAppPool;
        private System.Windows.Forms.ComboBox cmbAppPool;
        private System.Windows.Forms.Label lblServer;
        private System.Windows.Forms.TextBox txtServer;
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.TextBox txtPort;
        private System.Windows.Forms.Label lblTimeout;
        private System.Windows.Forms.TextBox txtTimeout;
        private System.Windows.Forms.CheckBox chkForce;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.TextBox txtOutput;
    }
}
