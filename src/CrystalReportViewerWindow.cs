using System;
using Sage.Configuration;

namespace Sage.UI.AppShell
{
	/// <summary> 
	/// An implementation of the Windows Container Content Window that 
	/// brings up a CrystalReport.
	/// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CrystalReportViewerWindow : IContentWindow, IReportCache
	{
		#region Protected Member Variables

        private IAppShell       _appshell;

        private string          _arguments;

        private InternalReportWindow _internalWindow;

        /// <summary>
        /// A new GUID per instance. InternalReportWindow uses it to find and remove this window
        /// from the shell's content windows when a load fails.
        /// </summary>
        private string          _id = System.Guid.NewGuid().ToString();

        private Sage.Business.Reporting.Report _reportCache = null;
		#endregion
		#region constructor/destructor
		public CrystalReportViewerWindow()
		{
		}
		#endregion
		#region Public Methods

	    /// <summary>
        /// Returns the id of the windows content
        /// </summary>
        public string ID
        {
            get
            {
                return _id;
            }
        }

        /// <summary>
        /// Holds a report that was already loaded, such as the one from the validation worker. If
        /// it is set before the form is first created, the form is built from it rather than from
        /// the file path. Any value that is not a Report makes the setter throw
        /// InvalidCastException.
        /// </summary>
        public object ReportCache
        {
            get
            {
                return _reportCache;
            }
            set
            {
                _reportCache = (Sage.Business.Reporting.Report) value;
            }
        }

        public void Refresh()
        {
            // Once the form exists, its own report is the one shown and refreshed. Before that,
            // the cached report that the form will be built from is refreshed.
            if (_reportCache != null && _internalWindow == null)
            {
                // Refresh the cached report
                _reportCache.Document.Refresh();
                return;
            }

            //refresh the report on the window
            if (_internalWindow != null)
            {
                _internalWindow.CachedReport.Document.Refresh();
            }
        }

        /// <summary>
        /// This will always throw and InvalidOperationException because a Crystal Report Viewer
        /// window isn't initialized with a report document and with an instance of IAppShell.
        /// </summary>
        /// <param name="appshell"> The IAppShell instance. </param>
        public void Initialize(IAppShell appshell) 
        {
            string errorMessage = Strings.CrystalReportViewerWindowRequiresReportDocument;

            throw new InvalidOperationException(errorMessage);
        }
		/// <summary>
		/// This will initialize the window with an instance of IAppShell and a document.
		/// </summary>
		/// <param name="appshell"> The IAppShell instance. </param>
        /// <param name="arguments"> The arguments to initialize the window with. </param>
		public void InitializeWithArguments(IAppShell appshell, string arguments)
		{
			// Both checks run before any field is assigned, so a call that fails leaves the window
			// unchanged.
			ValidateAppShell(appshell);
			ValidateArguments(arguments);
			
            _appshell = appshell;

			_arguments = arguments;
		}
		
		/// <summary>
		/// Returns the document associated with this window.
		/// </summary>
		public string GetDocumentName()
		{
            // Return document associated with this window.
			return _arguments;
		}

        /// <summary>
        /// Returns the HWND to our window.
        /// </summary>
		public int GetWindow()
		{
            // Going through Window creates the form on first use, so asking for the handle builds
            // it.
            return (int)Window.Handle;
		}

        /// <summary>
        /// Returns the name to display in tab of control.
        /// </summary>
        public string GetName()
        {
            return Strings.ReportViewer;
        }

        /// <summary>
        /// Returns 0-based index of icon inside of AppShell.ImageManager.
        /// </summary>
        public int GetIcon()
        {
            return -1;
        }

        /// <summary>
        /// Shows the window.
        /// </summary>
        public void Show()
        {
            Window.Show();
        }

        /// <summary>
        /// Hides the window.
        /// </summary>
        public void Hide()
        {
            Window.Hide();
        }

        /// <summary>
        /// Returns true = yes
        /// </summary>
        public bool CanClose()
        {
            return true;
        }

        /// <summary>
        /// Returns true when window can be hidden.
        /// </summary>
        public bool CanHide()
        {
            return true;
        }

        /// <summary>
        /// Closes window.
        /// </summary>
        public void Close()
        {
            // CanClose always returns true here, so this check only matters if that changes.
            if (CanClose())
            {
                if (_internalWindow != null)
                {
                    _internalWindow.Close();
                    _internalWindow.Dispose();
                    // Clearing the field makes a later Show or Hide build a new form.
                    _internalWindow = null;
                }
            }
        }

		#endregion
		#region private members
        /// <summary>
        /// Created on first access. InitializeWithArguments must have run first, or the form's
        /// constructor rejects the null appshell.
        /// </summary>
        private InternalReportWindow Window
        {
            get 
            {
                if (_internalWindow == null)
                {
                    if (_reportCache == null)
                    {
                        _internalWindow = new InternalReportWindow(_appshell, _arguments, _id);
                    }
                    else
                    {
                        _internalWindow = new InternalReportWindow(_appshell, _reportCache, _id);
                        // The report-object constructor takes no file name, yet reloads and error
                        // messages use it, so it is set here.
                        _internalWindow.ReportFile = _arguments;
                    }

                    // Starts hidden. Only Show makes it visible.
                    _internalWindow.Visible = false;
                }
                
                return  _internalWindow;
            }
        }
		
		private void ValidateAppShell(IAppShell appshell)
		{
			if (appshell == null)
			{
				string errorMessage = Strings.NullAppShellInterfacePasssedToCrystalReportViewer;
				throw new ArgumentNullException("appshell", errorMessage);
			}
		}
		
		private void ValidateArguments(string arguments)
		{
			// An empty string is rejected too, although it is reported as ArgumentNullException.
			if (arguments == null || 
				arguments.Length == 0)
			{
				string errorMessage = Strings.EmptyOrNullArgumentsStringPassedToCrystalReportViewer;
				throw new ArgumentNullException("arguments", errorMessage);
			}
		}
		#endregion
	}
}
