/*
 * A modal progress dialog that validates a report file in the background. On Load it starts a
 * ReportValidatorWorker for the file given through ReportFile, which must be set before the dialog
 * is shown, along with a 500 ms timer that cycles the progress bar. The worker's completion event
 * is marshalled to the UI thread. There the timer stops and the worker's task is kept. The dialog
 * then closes with OK, or shows the worker's error and closes with Abort.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Sage.UI.AppShell
{
	public class ReportValidationForm : System.Windows.Forms.Form
	{
		private IAppShell _appShell = null;
        private string   _filename;
        private ITask    _reportTask;

        private System.Windows.Forms.ProgressBar _progressBar;
        private System.Windows.Forms.Label _messageLbl;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Timer _updateTimer;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if ( components != null )
                {
                    components.Dispose();
                }
            }
            
            base.Dispose( disposing );
        }
        
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportValidationForm));
            this._progressBar = new System.Windows.Forms.ProgressBar();
            this._messageLbl = new System.Windows.Forms.Label();
            this._updateTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // _progressBar
            // 
            resources.ApplyResources(this._progressBar, "_progressBar");
            this._progressBar.Maximum = 20;
            this._progressBar.Name = "_progressBar";
            // 
            // _messageLbl
            // 
            resources.ApplyResources(this._messageLbl, "_messageLbl");
            this._messageLbl.Name = "_messageLbl";
            // 
            // _updateTimer
            // 
            this._updateTimer.Interval = 500;
            this._updateTimer.Tick += new System.EventHandler(this._updateTimer_Tick);
            // 
            // ReportValidationForm
            // 
            resources.ApplyResources(this, "$this");
            this.ControlBox = false;
            this.Controls.Add(this._messageLbl);
            this.Controls.Add(this._progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ReportValidationForm";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.ReportValidationForm_Load);
            this.ResumeLayout(false);

        }
        #endregion

		public ReportValidationForm(IAppShell appshell)
		{
            _appShell = appshell;
			InitializeComponent();
			// Under Mono a form's InvokeRequired stays false until its handle creation has finished,
			// after Load. Creating it here lets a worker that completes during Load marshal its event.
			CreateHandle();
		}
		
        public ITask ValidatedReportTask
        {
            get { return _reportTask; }
        }

        public string ReportFile
        {
            set { _filename = value; }
        }

        private void ReportValidationForm_Load(object sender, System.EventArgs e)
        {
            // Passing false rejects any report that has parameters.
            ReportValidatorWorker worker = new ReportValidatorWorker(false, _appShell, _filename);
            worker.ValidationCompleted += new EventHandler(ValidatorWorker_ValidationCompleted);
            worker.Exec();
            _updateTimer.Start();
        }

        private void ValidatorWorker_ValidationCompleted(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                // Called on a background thread, will need to invoke property on main thread...
                object[] parms = new object[]{sender, e};
                // Invoke blocks the worker thread until the handler has finished on the UI thread.
                this.Invoke(new EventHandler(ValidatorWorker_ValidationCompleted), parms);
            }
            else
            {
                _updateTimer.Stop();

                ReportValidatorWorker worker = (ReportValidatorWorker)sender;
                _reportTask = worker.ReportTask;
                if (_reportTask != null)
                {
                    // On a modal dialog, setting DialogResult already ends ShowDialog with that
                    // result. Close below follows the same path for both outcomes.
                    DialogResult = DialogResult.OK;
                }
                else 
                {
                    string dialogTitle = (string) _appShell.ApplicationInfo.GetPropertyValue("Name");
                    MessageBox.Show(this, worker.ErrorMessage, dialogTitle,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                    DialogResult = DialogResult.Abort;
                }

                Close();
            }
        }

        private void _updateTimer_Tick(object sender, System.EventArgs e)
        {
            // With Maximum 20 and the default Step of 10, successive ticks show 0, 10, 20, then
            // reset to 0.
            if (_progressBar.Value == _progressBar.Maximum)
            {
                _progressBar.Value = 0;
            }
            else
            {
                _progressBar.PerformStep();
            }
        }
    }
}
