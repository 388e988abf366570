/*
 * Validates a report file on a dedicated thread. It loads the file into a Report and records an
 * error if the load fails, or if the report has parameters that are not allowed. Otherwise it
 * builds a CrystalReportTask that carries the loaded report as its cache and is named after the
 * report title. ValidationCompleted is raised on the worker thread on every path. Listeners then
 * read ReportTask, which is null on failure, and ErrorMessage.
 */
using System;
using System.IO;
using System.Threading;

namespace Sage.UI.AppShell
{
	internal class ReportValidatorWorker
	{
		#region Member Variables
		
		bool         m_allowParameters;
		IAppShell    m_appShell;
		/// <summary>
		/// Stays null unless validation succeeds.
		/// </summary>
		CrystalReportTask m_reportTask;
		Thread       m_reportThread;
		string       m_errorMessage;
        string       m_filename;
		#endregion

		#region Events

		/// <summary>
		/// Event fired when the validation is done.
		/// </summary>
		public event System.EventHandler ValidationCompleted;

		#endregion

		#region Constructors/Destructors

		public ReportValidatorWorker(bool allowParameters, IAppShell appShell, string filename)
		{
            m_allowParameters = allowParameters;
            m_appShell        = appShell;
            m_filename        = filename;
		}

		#endregion
		
		#region Properties
		
		public CrystalReportTask ReportTask
		{
			get { return m_reportTask; }
		}
		
		public string ErrorMessage 
		{
			get	{ return m_errorMessage; }
		}

		#endregion
		
		#region Operations

		public void Exec()
		{
			m_reportThread = new Thread(new ThreadStart(execThread));
			// A thread created this way is a foreground thread, so it keeps the process alive
			// until validation ends.
			m_reportThread.Start();
		}
		
		private void execThread()
		{
			try 
			{
				Sage.Business.Reporting.Report report = new Sage.Business.Reporting.Report();
				// A false return means the file is not treated as a Crystal report.
				if (report.Load(m_filename))
				{
					if (report.Parameters.GetParameterCount() > 0 && !m_allowParameters)
					{
						m_errorMessage = string.Format(Strings.ReportContainsParameters, m_filename);
					}
					else 
					{
						m_reportTask = new CrystalReportTask();
						m_reportTask.Initialize(m_appShell, m_filename);
                        // The loaded report travels with the task, so the viewer window does not
                        // have to load the file again.
                        m_reportTask.ReportCache = report;
						// Both names take the report title, falling back to the file name without
						// its extension.
						m_reportTask.ShortName = getReportTitle(report);
						m_reportTask.LongName  = m_reportTask.ShortName;
					}
				}
				else 
				{
					// Not a crystal report
					m_errorMessage = Strings.ReportDoesNotUseCrystalReportsFormat;
				}
			}
			catch (Exception e) 
			{
				// A task that failed part way is not handed on.
				m_reportTask = null;

				// The inner exception's message is preferred. Otherwise the message and stack
				// trace are logged and reported.
				if (e.InnerException != null)
				{
					m_errorMessage = string.Format(Strings.ReportCouldNotBeOpenedFormat, m_filename, e.InnerException.Message);
				}
				else 
				{
					m_errorMessage = string.Format(Strings.ErrorOccuredVerifyingReportFormat, e.Message, e.StackTrace);
				}
				
				Sage.Diagnostics.EventLogger.WriteMessage("Crystal Reports Verification",
					m_errorMessage, Sage.Diagnostics.MessageType.Error);
			}
			finally 
			{
				// Raised in finally, so listeners hear back even after an exception.
				FireValidationCompleted();
			}			
		}
		
		private string getReportTitle(Sage.Business.Reporting.Report report) 
		{
			string title = string.Empty;
			if (report != null && report.Document != null && report.Document.SummaryInfo != null)
			{
				title = report.Document.SummaryInfo.ReportTitle;
			}
			
			// For example, "Sales.rpt" with an empty title gives "Sales".
			if (string.IsNullOrEmpty(title)) 
			{
				return Path.GetFileNameWithoutExtension(m_filename);
			}
			
			return title;
		}

		#endregion

		#region Protected
		
		protected void FireValidationCompleted()
		{
			// With no subscribers, nothing is raised.
			if (ValidationCompleted != null)
				ValidationCompleted(this, EventArgs.Empty);
		}

		#endregion
	}
}
