// Stand-in for the business reporting layer (Sage.Business.Reporting): a report that the engine
// stand-in loads and that is pointed at the shell's data folder.
using System;
using System.IO;
using System.Linq;
using CrystalDecisions.CrystalReports.Engine;

namespace Sage.Business.Reporting
{
	public class Report : IDisposable
	{
		private ReportDocument _document;

		/// <summary>
		/// Raised after a good load.
		/// </summary>
		public event EventHandler InitReport;

		public ReportDocument Document { get { return _document; } }
		public ReportParameters Parameters { get { return new ReportParameters(_document); } }
		public string DesktopId { get; set; }

		/// <summary>
		/// Returns false when the file is not a report. When the engine cannot load it, throws an
		/// exception whose InnerException is the engine's reason.
		/// </summary>
		public bool Load(string path)
		{
			if (File.ReadLines(path).FirstOrDefault() != "[Report]")
			{
				return false;
			}

			ReportDocument document = new ReportDocument();
			try
			{
				document.Load(path);
			}
			catch (Exception e)
			{
				throw new InvalidOperationException("The report " + path + " could not be loaded.", e);
			}

			_document = document;
			if (InitReport != null)
			{
				InitReport(this, EventArgs.Empty);
			}

			return true;
		}

		/// <summary>
		/// Points every table at the data folder and checks that each is there. The stand-in's
		/// data source is a folder of files, so it takes no logon.
		/// </summary>
		public void Configure(string dataFolder, string userId, string password)
		{
			foreach (Table table in _document.Tables)
			{
				table.Location = dataFolder;
				table.ReadRows();
			}
		}

		public void Dispose()
		{
			if (_document != null)
			{
				_document.Dispose();
			}
		}
	}

	public class ReportParameters
	{
		private readonly ReportDocument _document;

		public ReportParameters(ReportDocument document)
		{
			_document = document;
		}

		public int GetParameterCount()
		{
			return _document.ParameterFields.Count;
		}
	}
}
