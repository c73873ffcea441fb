/*
 * Lets the user install or upgrade the web app from a form. The constructor fills the website and
 * application pool lists from IIS. OppdaterValg switches the controls between install and upgrade
 * mode. btnStart_Click turns the choices into command-line options for SilentSetup and shows what
 * it printed.
 */
namespace SyviTor
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    /// <summary>
    /// Vindu for installasjon og oppgradering av web app
    /// </summary>
    public partial class Install : Form
    {
        public Install()
        {
            InitializeComponent();
            using (IISHelper iis = new IISHelper())
            {
                cmbWebsite.Items.AddRange(iis.GetWebsites());
                cmbAppPool.Items.AddRange(iis.GetApplicationPools());
            }
            // Called once here so the controls already match whichever radio button is checked at
            // start.
            OppdaterValg(this, EventArgs.Empty);
        }

        /// <summary>
        /// Fyller WebApp navn på nytt når website eller valget endres
        /// </summary>
        private void OppdaterValg(object sender, EventArgs e)
        {
            bool oppgradering = rbOppgradering.Checked;
            cmbAppName.Items.Clear();
            cmbAppName.Text = string.Empty;
            // An upgrade must pick an existing application, while an install may type a new name.
            cmbAppName.DropDownStyle = oppgradering ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown;
            if (oppgradering && cmbWebsite.SelectedItem != null)
            {
                using (IISHelper iis = new IISHelper())
                {
                    cmbAppName.Items.AddRange(iis.GetApplications(cmbWebsite.Text).ToArray());
                }
            }
            // Pool, server, port and timeout are sent only for an install, so they are locked
            // during an upgrade.
            cmbAppPool.Enabled = txtServer.Enabled = txtPort.Enabled = txtTimeout.Enabled = !oppgradering;
            chkForce.Enabled = oppgradering;
        }

        /// <summary>
        /// Starter SilentSetup med de samme parametrene som kommandolinjen
        /// </summary>
        private async void btnStart_Click(object sender, EventArgs e)
        {
            // Each value is joined straight onto its switch, so the website Default Web Site
            // becomes "-wDefault Web Site".
            var param = new List<string> { Application.ExecutablePath, "-w" + cmbWebsite.Text, "-n" + cmbAppName.Text };
            if (rbOppgradering.Checked)
            {
                param.Add("-o");
                if (chkForce.Checked)
                {
                    param.Add("-f");
                }
            }
            else
            {
                param.AddRange(new[] { "-i", "-a" + cmbAppPool.Text, "-s" + txtServer.Text, "-p" + txtPort.Text, "-d" + txtTimeout.Text });
            }

            var output = new StringWriter();
            // Everything SilentSetup writes to the console lands in this writer, followed by any
            // exception message, and is shown in txtOutput at the end.
            Console.SetOut(output);
            try
            {
                // SilentSetup runs on a pool thread so the form stays responsive, and await
                // resumes on the form's thread before txtOutput is set.
                await Task.Run(() => new SilentSetup(param.ToArray()));
            }
            catch (Exception ex)
            {
                output.WriteLine(ex.Message);
            }
            txtOutput.Text = output.ToString();
        }
    }
}
