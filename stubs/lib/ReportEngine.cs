// Stand-in for the report engine (CrystalDecisions.CrystalReports.Engine) and its viewer control
// (CrystalDecisions.Windows.Forms). Its report format is a text file: a first line "[Report]",
// then "Title=...", "Table=NAME" (rows: the lines of the file NAME in the table's location) and
// "Parameter=NAME" lines. The viewer is no renderer: it shows the title and the rows as text.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace CrystalDecisions.CrystalReports.Engine
{
	public class InternalException : Exception
	{
		public InternalException(string message) : base(message)
		{
		}
	}

	public class DataSourceException : Exception
	{
		public DataSourceException(string message) : base(message)
		{
		}
	}

	public class SummaryInfo
	{
		public string ReportTitle { get; set; }
	}

	public class Table
	{
		private readonly string _name;
		private string _location;
		private string[] _rows;

		public Table(string name, string location)
		{
			_name = name;
			_location = location;
		}

		public string Location
		{
			get { return _location; }
			set { _location = value; _rows = null; }
		}

		/// <summary>
		/// Reads the lines of the file named after the table in its location, once until Refresh.
		/// </summary>
		public string[] ReadRows()
		{
			if (_rows == null)
			{
				string file = Path.Combine(_location, _name);
				if (!File.Exists(file))
				{
					throw new DataSourceException("Failed to open the data source: table could not be found: " + file);
				}

				_rows = File.ReadAllLines(file);
			}

			return _rows;
		}

		public void Refresh()
		{
			_rows = null;
		}
	}

	public class ReportDocument : IDisposable
	{
		private readonly SummaryInfo _summaryInfo = new SummaryInfo();
		private readonly List<string> _parameterFields = new List<string>();
		private readonly List<Table> _tables = new List<Table>();

		public SummaryInfo SummaryInfo { get { return _summaryInfo; } }
		public List<string> ParameterFields { get { return _parameterFields; } }
		public List<Table> Tables { get { return _tables; } }

		/// <summary>
		/// Reads the lines after the header. Tables start out in the report file's folder.
		/// </summary>
		public void Load(string filename)
		{
			string folder = Path.GetDirectoryName(Path.GetFullPath(filename));
			string[] lines = File.ReadAllLines(filename);
			for (int i = 1; i < lines.Length; i++)
			{
				string line = lines[i].Trim();
				int separator = line.IndexOf('=');
				string key = separator > 0 ? line.Substring(0, separator) : line;
				string value = line.Substring(separator + 1);
				switch (key)
				{
					case "":
						break;
					case "Title":
						_summaryInfo.ReportTitle = value;
						break;
					case "Table":
						_tables.Add(new Table(value, folder));
						break;
					case "Parameter":
						_parameterFields.Add(value);
						break;
					default:
						throw new InternalException(string.Format("Line {0} is not a report line: {1}", i + 1, line));
				}
			}
		}

		/// <summary>
		/// Drops the rows read so far, so that they are read again.
		/// </summary>
		public void Refresh()
		{
			_tables.ForEach(table => table.Refresh());
		}

		public void Dispose()
		{
			_tables.Clear();
		}
	}
}

namespace CrystalDecisions.Windows.Forms
{
	using CrystalDecisions.CrystalReports.Engine;

	public delegate void ExceptionEventHandler(object source, ExceptionEventArgs e);

	public delegate void RefreshEventHandler(object source, ViewerEventArgs e);

	public class ExceptionEventArgs : EventArgs
	{
		private readonly Exception _exception;

		public ExceptionEventArgs(Exception exception)
		{
			_exception = exception;
		}

		public Exception Exception { get { return _exception; } }
		public bool Handled { get; set; }
	}

	public class ViewerEventArgs : EventArgs
	{
	}

	/// <summary>
	/// Shows its report source as text below a tool bar with a Refresh button.
	/// </summary>
	public class CrystalReportViewer : UserControl
	{
		private readonly ToolStrip _toolStrip = new ToolStrip();
		private object _reportSource;

		public CrystalReportViewer()
		{
			_toolStrip.Items.Add("Refresh", null, delegate { if (ReportRefresh != null) ReportRefresh(this, new ViewerEventArgs()); });
			Controls.Add(_toolStrip);
			ResizeRedraw = true;
		}

		public event ExceptionEventHandler HandleException;
		public event RefreshEventHandler ReportRefresh;

		public int ActiveViewIndex { get; set; }
		public string SelectionFormula { get; set; }
		public string ViewTimeSelectionFormula { get; set; }

		/// <summary>
		/// Setting a ReportDocument reads its title and rows into Text.
		/// </summary>
		public object ReportSource
		{
			get { return _reportSource; }
			set
			{
				_reportSource = value;
				Text = Read(value as ReportDocument);
				Invalidate();
			}
		}

		/// <summary>
		/// Text lines have one size, so any zoom factor shows the same.
		/// </summary>
		public void Zoom(int zoomFactor)
		{
			Invalidate();
		}

		private string Read(ReportDocument document)
		{
			StringBuilder text = new StringBuilder();
			if (document != null)
			{
				text.AppendLine(document.SummaryInfo.ReportTitle);
				try
				{
					foreach (Table table in document.Tables)
					{
						text.AppendLine().AppendLine(string.Join(Environment.NewLine, table.ReadRows()));
					}
				}
				catch (Exception e)
				{
					ExceptionEventArgs args = new ExceptionEventArgs(e);
					if (HandleException != null)
					{
						HandleException(this, args);
					}

					if (!args.Handled)
					{
						throw;
					}
				}
			}

			return text.ToString();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Rectangle page = new Rectangle(8, _toolStrip.Bottom + 8, Width - 16, Height - _toolStrip.Bottom - 16);
			TextRenderer.DrawText(e.Graphics, Text, Font, page, ForeColor, TextFormatFlags.WordBreak);
		}
	}
}
