/*
 * Hosts a Crystal report as an SDI document task. It names the viewer window type and its
 * assembly, which is loaded from the executing assembly's folder, and derives its names and
 * description from the document path. When the content window is initialized, the task passes it
 * the document path and any report already loaded into ReportCache. IReportCache.Refresh reloads
 * the report from the window's document name, stores it as the window's cache and asks the window
 * to refresh.
 */
using System;
using System.IO;
using System.Reflection;
using Sage.Configuration;

namespace Sage.UI.AppShell
{
	/// <summary> 
	/// A host-able ITask implementation that specializes 
	/// SDI window content to use windows forms ContentWindow Crystal Reports.
	/// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CrystalReportTask : SDIDocumentWindowTask, IReportCache
	{
        /// <summary>
        /// A report object loaded before the window exists. It is handed to the window so the
        /// viewer can show it without loading the file again.
        /// </summary>
        private object _reportCache = null;

		#region constructor/destructor

		public CrystalReportTask()
		{
		}

		#endregion

        #region override methods

        protected override string DocumentAttributeName
        {
            get { return  "Report"; }
        }

        public object ReportCache
        {
            get
            {
                return _reportCache;
            }
            set
            {
                _reportCache = value;
            }
        }

        #endregion

        protected override string GetTypeDescription()
        {
            string retVal = Strings.CrystalReport;
            // With no document, the plain description is used. Otherwise the format string gets
            // the resolved document path.
            if (_document != null && _document.Length > 0)
            {
                retVal = string.Format(Strings.CrystalReportFormat, Paths.ResolveUrl(_document));
            }

            return retVal;
        }

        protected override void InitializeDefaultWindowType()
        {
            _contentWindowType     = "Sage.UI.AppShell.CrystalReportViewerWindow";
			_contentWindowAssembly = "tsShellReportWindow";
            // The window assembly is looked up in the same folder as the assembly running this
            // code.
            _contentWindowCodeBase = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        protected override void InitializeTask()
        {
            if (_document != null)
            {
                // For example, "C:\Reports\Sales.rpt" gives the ShortName "Sales" and the LongName
                // "Sales.rpt".
                ShortName = Path.GetFileNameWithoutExtension(_document);
                LongName  = Path.GetFileName(_document);
            }
        }

        protected override void InitializeContentWindow(IContentWindow window)
        {
            if (window != null)
            {
                // For CrystalReportViewerWindow, this throws ArgumentNullException when the
                // document is null or empty, before any cache is handed over.
                window.InitializeWithArguments(_appshell, Document);

                // hand over the currently cached report, if there's a window to manage it.
                if (_reportCache != null && window is IReportCache)
                {
                    IReportCache reportCache = (IReportCache) window;
                    reportCache.ReportCache = _reportCache;
                }
                
                // The window is stored only after initialization succeeds, so a throw leaves the
                // earlier window in place.
                _contentWindow = window;
            }
            else 
            {
                string errorMessage = Strings.AttemptingToInitializeNullCrystalReportViewer;
                throw new InvalidOperationException(errorMessage);
            }
        }

        protected override void SetDefaultIcon()
        {
            _iconIndex = _appshell.ImageManager.IndexOfIcon("Report");
        }

        /// <summary>
        /// Reloading from the window's own document name makes the cache follow the file that is
        /// actually open. The window's Refresh then refreshes either that cache or the form's
        /// report.
        /// </summary>
        void IReportCache.Refresh()
        {
            if (_contentWindow != null && _contentWindow is IReportCache)
            {
                // Report document can be validated against the currently opened report file. (see ReportValidationForm)
                // This can cause inconsistencies with the documentname and the opened report.
                CrystalReportViewerWindow contentWindow = (CrystalReportViewerWindow)_contentWindow;
                Sage.Business.Reporting.Report report = new Sage.Business.Reporting.Report();
                report.Load(contentWindow.GetDocumentName());
                contentWindow.ReportCache = report;

                contentWindow.Refresh();
            }
        }
	}
}
