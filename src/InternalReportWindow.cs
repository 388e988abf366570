/*
 * A borderless form that loads, configures and shows a Crystal report in a viewer control. On Load
 * it shows a status label and starts a one-shot 50 ms timer. The timer's thread-pool callback
 * loads the report file, or, for a report passed in already loaded, schedules display directly.
 * When a report raises InitReport, ReportLoaded configures it with the data folder and credentials
 * from the shell's global data store and marshals display to the UI thread. A DATA_FOLDER_CHANGED
 * message or a viewer refresh discards the report and repeats the cycle. Load failures are shown,
 * logged and close the hosting content window.
 */
using System;
using System.IO;
using System.Threading;
using System.Runtime.Serialization;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;
using Sage.Diagnostics;
using Sage.Messaging;
using Sage.Business.Reporting;
using CrystalDecisions.CrystalReports.Engine;

namespace Sage.UI.AppShell
{
    [System.Runtime.InteropServices.ComVisible(false)]
    internal class InternalReportWindow : System.Windows.Forms.Form, IMessageTargetWithReturn
	{
		#region Private Member Variables
		
        // Used for thread delegation.
		delegate void ProcessReportDelegate();
        // Used for thread delegation.
		delegate void ShowErrorDelegate(Exception e);
        // Used for thread delegation.
		delegate void UpdateLabelDelegate(string value);
		
        // Name of the report file to show.
		private string          _reportFile = null;

        /// <summary>
        /// The ID of the content window that shows this form. CloseContentWindow uses it to find
        /// and remove that window.
        /// </summary>
        private string          _id         = string.Empty;
		
        // The report
		private Report _report;
		
        // Used to start loading/configuring of report in separate thread.
		private System.Threading.Timer _reportTimer = null;

		// The appshell for this instance
		private readonly IAppShell _appshell;
        private System.Windows.Forms.Label _reportStatusLbl;
        private CrystalDecisions.Windows.Forms.CrystalReportViewer _crystalReportViewer;
        /// <summary>
        /// Set when a report source is assigned. The next viewer paint clears it and restores the
        /// default cursor.
        /// </summary>
        private bool crystalReportInDisplay=false;
        /// <summary>
        /// True only from the report-object constructor until the first LoadReport consumes it.
        /// </summary>
        private bool _reportCached = false;
        private System.ComponentModel.Container components = null;
		#endregion
		
		#region Constructor/Destructor
		/// <summary>
        /// Creates the window for a report file.
		/// </summary>
		/// <param name="appshell"> The AppShell instance to use. </param>
		/// <param name="reportFile"> The report file to show. </param>
		public InternalReportWindow(IAppShell appshell, string reportFile, string contentWindowId)
		{
            ArgumentValidator.ValidateNonNullReference(appshell, "appshell", "InternalReportWindow");
            ArgumentValidator.ValidateNonEmptyString(reportFile, "reportFile", "InternalReportWindow");

			_appshell   = appshell;
            _reportFile = reportFile;
            _id         = contentWindowId;
			
            _report = new Report();
            // The handler is attached before any load, so the first file load reaches
            // ReportLoaded.
            _report.InitReport += new EventHandler(ReportLoaded);
            
            InitializeComponent();
            
            // Registered after the controls exist, because a DATA_FOLDER_CHANGED message goes
            // straight to ShowLabel, which uses them.
            RegisterMessages();
		}  
		
        /// <summary>
		/// Creates the window for a report object.
		/// </summary>
		/// <param name="appshell"> The AppShell instance to use. </param>
		/// <param name="report"> The report object to show. </param>
        public InternalReportWindow(IAppShell appshell, Report report, string contentWindowId)
        {
            ArgumentValidator.ValidateNonNullReference(appshell, "appshell", "InternalReportWindow");
            ArgumentValidator.ValidateNonNullReference(report, "report", "InternalReportWindow");

            _appshell   = appshell;
            _id         = contentWindowId;
            
            _report = report;
            // The first LoadReport skips loading the file and goes straight to display.
            _reportCached = true;
            _report.InitReport += new EventHandler(ReportLoaded);
            
            InitializeComponent();
            
            RegisterMessages();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The form is removed from the message board before its report is disposed, so no
                // message can trigger a reload on a disposing form.
                UnregisterMessages();
                if (components != null) 
                {
                    components.Dispose();
                }

                if (_report != null)
                {
                   // This also disposes a report that was passed to the constructor.
                   _report.Dispose();
                }

            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InternalReportWindow));
            this._reportStatusLbl = new System.Windows.Forms.Label();
            this._crystalReportViewer = new CrystalDecisions.Windows.Forms.CrystalReportViewer();
            this.SuspendLayout();
            // 
            // _reportStatusLbl
            // 
            resources.ApplyResources(this._reportStatusLbl, "_reportStatusLbl");
            this._reportStatusLbl.Name = "_reportStatusLbl";
            // 
            // _crystalReportViewer
            // 
            this._crystalReportViewer.ActiveViewIndex = -1;
            resources.ApplyResources(this._crystalReportViewer, "_crystalReportViewer");
            this._crystalReportViewer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._crystalReportViewer.Name = "_crystalReportViewer";
            this._crystalReportViewer.SelectionFormula = "";
            this._crystalReportViewer.ViewTimeSelectionFormula = "";
            this._crystalReportViewer.Paint += new System.Windows.Forms.PaintEventHandler(this._crystalReportViewer_Paint);
            this._crystalReportViewer.HandleException += new CrystalDecisions.Windows.Forms.ExceptionEventHandler(this._crystalReportViewer_HandleException);
            this._crystalReportViewer.ReportRefresh += new CrystalDecisions.Windows.Forms.RefreshEventHandler(this._crystalReportViewer_ReportRefresh);
            // 
            // InternalReportWindow
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._crystalReportViewer);
            this.Controls.Add(this._reportStatusLbl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "InternalReportWindow";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.InternalReportWindow_Load);
            this.ResumeLayout(false);

        }
        #endregion
		#endregion
		
		#region Public Properties
        public string ReportFile
        {
            get { return _reportFile; }
            set { _reportFile = value; }
        }
        
        public override object InitializeLifetimeService()
        {
            // This class is used to display the report only and its lifetime is
            // managed by the CrystalReportViewerWindow. Returning null will cause
            // this class to never expire unless explicitly disconnected.
            return null;
        }
		
		/// <summary>
		/// Gets the internally cached report.
		/// </summary>
		public Report CachedReport 
		{
			// After a data folder change or a viewer refresh, this is a newly created report, not
			// the one passed in.
			get { return _report; }
		}
		#endregion

        #region IMessageTargetWithReturn Implementation

        private void RegisterMessages()
        {
            _appshell.LocalMessageBoard.TargetCache.AddRunningTarget("DATA_FOLDER_CHANGED", this);
        }

        private void UnregisterMessages()
        {
            _appshell.LocalMessageBoard.TargetCache.RemoveRunningTarget("DATA_FOLDER_CHANGED", this);

            // Removing with a new delegate works because delegates with the same target and method
            // compare equal.
            _crystalReportViewer.HandleException -= new CrystalDecisions.Windows.Forms.ExceptionEventHandler(this._crystalReportViewer_HandleException);
			_crystalReportViewer.ReportRefresh -= new CrystalDecisions.Windows.Forms.RefreshEventHandler(this._crystalReportViewer_ReportRefresh);
        }

        /// <summary>
        /// Always answers with success XML. Only DATA_FOLDER_CHANGED triggers work, and other
        /// message IDs are ignored.
        /// </summary>
        public string ReceiveMessage(string xmlTypeDescriptor, object argument)
        {
			SuccessResponse response = new SuccessResponse();

            MessageTypeDescriptorReader typeDescriptorReader =
				new MessageTypeDescriptorReader(xmlTypeDescriptor);
			
			if (typeDescriptorReader.MessageId == "DATA_FOLDER_CHANGED")
			{
                OnDataFolderChange();
			}

			return response.Xml;
        }
        #endregion

		#region Private Methods
		
        private void OnDataFolderChange()
		{
            // ShowLabel clears the viewer's ReportSource before the old report is disposed, so the
            // viewer never holds a disposed document.
            ShowLabel();
            _report.Dispose();
            _report = new Report();
            // The new report needs its own InitReport handler, because the old subscription went
            // with the disposed report.
            _report.InitReport += new EventHandler(ReportLoaded);
            LoadReportOnDataFolderChange();
		}
		
		private void LoadReportOnDataFolderChange()
		{
			ApplyTheme();
			ShowLabel();
			// A one-shot timer: it fires after 50 ms, and an infinite period turns off repeats. The
			// callback runs on a thread-pool thread.
			_reportTimer = new System.Threading.Timer(new TimerCallback(ReportTrigger), null, 50, Timeout.Infinite);
		}

		/// <summary>
		/// The timer lets the form paint its label first and moves the blocking load off the UI
		/// thread.
		/// </summary>
		private void InternalReportWindow_Load(object sender, System.EventArgs e)
		{
			ApplyTheme();
			ShowLabel();
			_reportTimer = new System.Threading.Timer(new TimerCallback(ReportTrigger), null, 50, Timeout.Infinite);
		}
		
		/// <summary>
		/// Runs on a thread-pool thread. The timer is disposed only after LoadReport returns.
		/// </summary>
		private void ReportTrigger(object state)
		{
			LoadReport();
			if ( _reportTimer != null )
				_reportTimer.Dispose();
			_reportTimer = null;
		}

        private void ShowLabel()
        {
            // The wait cursor stays until ShowReport, ShowError or the viewer's first paint resets
            // it.
            Cursor = Cursors.WaitCursor;
            // set the report source to null before hiding reports viewer
            this._crystalReportViewer.ReportSource = null;
            this._crystalReportViewer.Hide();
            this._reportStatusLbl.Show();
        }
		
		private void ShowReport()
		{
			this._reportStatusLbl.Hide();
            this._crystalReportViewer.Show();
            this._crystalReportViewer.ReportSource = _report.Document;
            this._crystalReportViewer.Cursor = Cursors.WaitCursor;
            // This keeps the viewer's wait cursor until the report is first painted.
            crystalReportInDisplay = true;
            this._crystalReportViewer.Zoom(1);
			Cursor = Cursors.Default;
		}
		
		private void ShowError(Exception error)
		{
			// On a worker thread, Invoke blocks until the message box is closed on the UI thread.
			if (InvokeRequired) 
			{
				object[] parms = new object[]{error};
				Invoke(new ShowErrorDelegate(ShowError), parms);	
			}
			else
			{
				// Default error Message
                string message = error.Message;

                // Database Table Missing Error.
                if (error is InternalException ||
                    (error is DataSourceException && error.Message.Length > 0 && error.Message.ToLower().IndexOf(Strings.TableCouldNotBeFound) > 0))
                {
                    message = string.Format(Strings.ReportCouldNotBeOpenedDataMissingFormat, _reportFile);
                }
				else if (error.InnerException != null)
				{
                    // Otherwise the inner exception's message is used if there is one, and the
                    // exception's own message if not.
                    message = string.Format(Strings.ReportCouldNotBeOpenedFormat, _reportFile, error.InnerException.Message);
				}

                string logMessage = string.Format(Strings.MessageStackTraceFormat, message, error.StackTrace);
				EventLogger.WriteMessage("Crystal Report Window", logMessage, MessageType.Error);

                // The dialog title is the application's Name property.
                string dialogTitle = (string) _appshell.ApplicationInfo.GetPropertyValue("Name");
                MessageBox.Show(this, message, dialogTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);

				Cursor = Cursors.Default;
			}
		}
		
		private void UpdateLabel(string action)
		{
			if (InvokeRequired) 
			{
				object[] parms = new object[]{action};
				Invoke(new UpdateLabelDelegate(UpdateLabel), parms);	
			}
			else
			{
				this._reportStatusLbl.Text = action;
			}
		}

        private string DataFolder
        {
            // Only a failure reading the data folder is shown to the user. User ID and password
            // fall back to an empty string silently.
            get { return InternalGetGlobalDataProp("DataFolder", true); }
        }

        private string UserID
        {
            get { return InternalGetGlobalDataProp("UserID", false); }
        }

        private string Password
        {
            get { return InternalGetGlobalDataProp("Password", false); }
        }

        private string InternalGetGlobalDataProp(string prop, bool showError)
        {
            string retVal = string.Empty;
            
            try
            {
                // The key is the shell ID followed by the property name. For example, ID "A1" and
                // "DataFolder" give "A1DataFolder".
                string theID = _appshell.ID + prop;
                if (_appshell.GlobalDataStore.Contains(theID))
                {
                    // A missing key leaves an empty string. A value that is not a string gives
                    // null.
                    retVal = _appshell.GlobalDataStore.GetData(theID) as string;
                }
            }
            catch (Exception e)
            {
                if (showError) ShowError(e);
            }

            return retVal;
        }

		private void LoadReport()
        {
            try
            {
                UpdateLabel(Strings.LoadingLabel);
                if (_reportCached)
                {
                    // Cleared so that any later reload goes through the file path.
                    _reportCached = false;
                    // A cached report is displayed without ConfigureReport. Display is scheduled
                    // only from a non-UI thread once the form's handle exists.
                    if (this.InvokeRequired && this.Created)
                    {
                        // Schedule the display of the report on the UI thread.
                        BeginInvoke(new ProcessReportDelegate(ReportLoadedAction), null);
                    }
                }
                else
                {
                    // Open a new Crystal report, if file exists
                    if (File.Exists(_reportFile) && Created)
                    {
                        _report.Load(_reportFile);
                    }
                    else
                    {
                        // A missing file or a form that is not yet created is only logged. The
                        // status label stays visible and the window stays open.
                        string logMessage = Strings.ErrorLoadingReportFileNotFoundFormat + " " + _reportFile;
                        EventLogger.WriteMessage("Crystal Report Window", logMessage, MessageType.Error);
                    }
                }
            }
            catch (Exception e)
            {
                // Display error to user.
                ShowError(e);
                
                // Destroy the report since it errored out.
                _report.Dispose();

                // The controls, cursor and content window belong to the UI thread.
                Invoke((ProcessReportDelegate) delegate
                {
                    // show the report viewer.
                    this._reportStatusLbl.Hide();
                    // The viewer is shown again before the content window is closed.
                    this._crystalReportViewer.Show();
                    
                    // Reset the cursor state.
                    Cursor = Cursors.Default;

                    // close the window
                    CloseContentWindow();
                });
            }
		}

        private void CloseContentWindow()
        {
            if (_appshell != null)
            {
                // Closing the CrystalReportViewerWindow that created this form also closes and
                // disposes the form. The entry is then removed from the shell's collection.
                IContentWindow window = _appshell.ContentWindows.Item(_id);
                if (window != null)
                {
                    window.Close();
                    _appshell.ContentWindows.Remove(_id);
                }
            }
        }

		/// <summary>
		/// Runs on whatever thread raised InitReport. DesktopId is set before configuring.
		/// </summary>
		private void ReportLoaded(object sender, EventArgs args)
		{
            _report.DesktopId = _appshell.ID;
            // Set the initial report parameters.
            ConfigureReport();

			// Display is scheduled only when the event arrives off the UI thread and the form's
			// handle exists.
			if ( this.InvokeRequired && this.Created )
			{
				// Schedule the display of the report on the UI thread.
				BeginInvoke(new ProcessReportDelegate(ReportLoadedAction), null);
			}			
		}

		/// <summary>
		/// Runs on the UI thread. Exceptions are shown here instead of escaping from the
		/// BeginInvoke callback.
		/// </summary>
		private void ReportLoadedAction() 
		{
			try 
			{
				DisplayReport();
			}
			catch (Exception error) 
			{
				ShowError(error);
			}			
		}

        private void ConfigureReport()
        {
            UpdateLabel(Strings.ConfiguringLabel);
            if (_report != null)
            {
                _report.Configure(DataFolder, UserID, Password);
            }
        }
		
		private void DisplayReport()
		{
			UpdateLabel(Strings.DisplayingLabel);
            ShowReport();		
		}
		
		#endregion

        /// <summary>
        /// Event handler for the Crystal Report Viewer HandleException event.
        /// </summary>
        private void _crystalReportViewer_HandleException(object source, CrystalDecisions.Windows.Forms.ExceptionEventArgs e)
        {
            ShowError(e.Exception);
            // Marks the exception as handled after the error is shown.
            e.Handled = true;
        }

        /// <summary>
        /// Event handler for the Crystal Report Viewer ReportRefresh event.
        /// </summary>
        private void _crystalReportViewer_ReportRefresh(object source, CrystalDecisions.Windows.Forms.ViewerEventArgs e)
        { 
            // A viewer refresh rebuilds and reconfigures the report from scratch, the same way a
            // data folder change does.
            OnDataFolderChange();
        }

		#region Theme Support

		private void ApplyTheme()
		{
			// apply tool bar theme
			Sage.UI.Themes.ContentWindowToolBarTheme toolBarTheme = 
				new Sage.UI.Themes.ContentWindowToolBarTheme(_appshell.Theme);
			
			// The viewer and the label take the toolbar theme's background color.
			_crystalReportViewer.BackColor = toolBarTheme.BackColor;
            _reportStatusLbl.BackColor = toolBarTheme.BackColor;
		}

        #endregion

        private void _crystalReportViewer_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            // One-shot: only the first paint after ShowReport resets the cursor.
            if (crystalReportInDisplay)
            {
                _crystalReportViewer.Cursor = Cursors.Default;
                crystalReportInDisplay = false;
                }
        }
    }
}
