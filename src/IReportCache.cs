namespace Sage.UI.AppShell
{
	/// <summary>
	/// Implemented by what holds an already loaded report: the task and its content window.
	/// </summary>
	public interface IReportCache
	{
		/// <summary>
		/// The loaded report, kept as object.
		/// </summary>
		object ReportCache { get; set; }

		/// <summary>
		/// Refreshes the cached report.
		/// </summary>
		void Refresh();
	}
}
