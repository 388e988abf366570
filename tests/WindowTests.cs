/*
 * Tests for a report shown in CrystalReportViewerWindow. The Show helper does what the host does:
 * it initializes the window with the shell and a report path, registers it in the shell's
 * ContentWindows and shows it. The tests check that tables are read from the shell's DataFolder
 * rather than the report's folder, that a cached report is shown without reading the file again,
 * that a data folder message, the viewer's Refresh button or a refresh through the task reads the
 * rows again, and how a missing table and a missing file are reported. The tests wait on the
 * viewer's text through Pump so that any work handed back to the message loop can finish.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CrystalDecisions.Windows.Forms;
using Sage.Business.Reporting;
using Sage.Messaging;
using Xunit;

namespace Sage.UI.AppShell.Tests
{
	/// <summary>
	/// Showing, reloading and refreshing a report in its window.
	/// </summary>
	public class WindowTests : Fixture
	{
		private CrystalReportViewerWindow Show(string file)
		{
			CrystalReportViewerWindow window = new CrystalReportViewerWindow();
			window.InitializeWithArguments(Shell, file);
			// The window is registered before Show, so a later removal shows up as Item returning
			// null.
			Shell.ContentWindows.Add(window);
			window.Show();
			return window;
		}

		[Fact]
		public void ShowConfiguresTheReportWithTheShellsDataFolderAndShowsItsRows()
		{
			SetDataFolder("data");
			Write("data/Orders", "order 1", "order 2");
			// The report lives in reports/ while the rows are in data/; the engine starts each
			// table in the report's folder, so "order 2" can only come from the DataFolder.
			CrystalReportViewerWindow window = Show(Write("reports/Sales.rpt", "[Report]", "Title=Sales", "Table=Orders"));
			CrystalReportViewer viewer = ViewerOf(window);

			Assert.True(Pump(() => viewer.Text.Contains("order 2")));
			Assert.StartsWith("Sales", viewer.Text);
			// DesktopId is the shell's ID, and the back colour is the theme's ToolBarBackColor.
			Assert.Equal("T", FormOf(window).CachedReport.DesktopId);
			Assert.Equal(Color.Khaki, viewer.BackColor);
			window.Close();
		}

		[Fact]
		public void TheWindowChecksItsArguments()
		{
			CrystalReportViewerWindow window = new CrystalReportViewerWindow();

			Assert.Throws<InvalidOperationException>(() => window.Initialize(Shell));
			Assert.Throws<ArgumentNullException>(() => window.InitializeWithArguments(null, "Sales.rpt"));
			// An empty file name fails as a null argument, not as an empty one.
			Assert.Throws<ArgumentNullException>(() => window.InitializeWithArguments(Shell, ""));
			Assert.Throws<InvalidCastException>(() => window.ReportCache = "Sales.rpt");
			// Nothing has been loaded, so there is no document name.
			Assert.Null(window.GetDocumentName());
		}

		[Fact]
		public void AWindowBuiltFromTheCachedReportShowsItWithoutLoadingTheFileAgain()
		{
			string file = Write("Sales.rpt", "[Report]", "Table=Orders");
			// No DataFolder is set, so the table stays in the report's folder, where Orders is
			// written.
			Write("Orders", "order 1");
			IContentWindow window = Validate(file).ReportTask.Open();
			// With the file deleted, the text can only come from the report that was validated
			// earlier.
			File.Delete(file);
			window.Show();

			Assert.True(Pump(() => ViewerOf(window).Text.Contains("order 1")));
			window.Close();
		}

		[Fact]
		public void ADataFolderChangeOrTheRefreshButtonReloadsFromTheCurrentDataFolder()
		{
			Write("a/Orders", "from a");
			Write("b/Orders", "from b");
			SetDataFolder("a");
			CrystalReportViewerWindow window = Show(Write("Sales.rpt", "[Report]", "Table=Orders"));
			CrystalReportViewer viewer = ViewerOf(window);
			Assert.True(Pump(() => viewer.Text.Contains("from a")));

			// The form answers a message under any id with a success response, but the text stays
			// the same, because only DATA_FOLDER_CHANGED reloads.
			Shell.LocalMessageBoard.TargetCache.AddRunningTarget("OTHER", FormOf(window));
			Assert.Equal(new[] { new SuccessResponse().Xml }, Shell.LocalMessageBoard.Send("OTHER", null));
			Assert.Contains("from a", viewer.Text);

			SetDataFolder("b");
			Shell.LocalMessageBoard.Send("DATA_FOLDER_CHANGED", null);
			Assert.True(Pump(() => viewer.Text.Contains("from b")));

			SetDataFolder("a");
			// Items[0] is the viewer's Refresh button, which raises ReportRefresh.
			viewer.Controls.OfType<ToolStrip>().Single().Items[0].PerformClick();
			Assert.True(Pump(() => viewer.Text.Contains("from a")));
			window.Close();
		}

		[Fact]
		public void RefreshThroughTheTaskGivesTheWindowANewlyLoadedReport()
		{
			Write("Orders", "order 1");
			CrystalReportTask task = Validate(Write("Sales.rpt", "[Report]", "Title=Sales", "Table=Orders")).ReportTask;
			IReportCache window = (IReportCache)task.Open();
			object validated = window.ReportCache;

			((IReportCache)task).Refresh();

			// A refresh through the task gives the window a new Report object rather than the
			// validated one.
			Assert.NotSame(validated, window.ReportCache);
			Assert.Equal("Sales", ((Report)window.ReportCache).Document.SummaryInfo.ReportTitle);

			// Once shown, the report on the form is the one refreshed.
			IContentWindow shown = (IContentWindow)window;
			shown.Show();
			Assert.True(Pump(() => ViewerOf(shown).Text.Contains("order 1")));
			// ReadRows keeps the rows it has read until Refresh, so "order 2" shows that the shown
			// form's report was refreshed.
			Write("Orders", "order 2");
			((IReportCache)task).Refresh();
			Assert.Equal(new[] { "order 2" }, FormOf(shown).CachedReport.Document.Tables[0].ReadRows());
			shown.Close();
		}

		[Fact]
		public void AMissingTableClosesTheWindowAndAMissingFileIsOnlyLogged()
		{
			// The "empty" folder is never created, so reading Orders throws DataSourceException.
			SetDataFolder("empty");
			string file = Write("Sales.rpt", "[Report]", "Table=Orders");
			CrystalReportViewerWindow window = Show(file);
			CrystalReportViewer viewer = ViewerOf(window);
			int viewerShownOn = 0;
			// Records the thread the viewer becomes visible on; it must be the test's own UI
			// thread.
			viewer.VisibleChanged += delegate { if (viewer.Visible) viewerShownOn = Thread.CurrentThread.ManagedThreadId; };

			// The failed load removes the window from ContentWindows and shows one message box
			// titled with the shell's Name.
			Assert.True(Pump(() => Shell.ContentWindows.Item(window.ID) == null));
			Assert.Equal(Thread.CurrentThread.ManagedThreadId, viewerShownOn);
			Assert.Equal(new[] { "Test Shell" }, MessageBoxTitles);
			Assert.Contains(string.Format(Strings.ReportCouldNotBeOpenedDataMissingFormat, file), Log.ToString());

			// Gone.rpt is never written; the error is only logged, so the window stays registered
			// and no second box appears.
			string gone = Path.Combine(Folder, "Gone.rpt");
			window = Show(gone);
			// The logged line is the format text, a space, and then the path.
			Assert.True(Pump(() => Log.ToString().Contains(Strings.ErrorLoadingReportFileNotFoundFormat + " " + gone)));
			Assert.Same(window, Shell.ContentWindows.Item(window.ID));
			Assert.Single(MessageBoxTitles);
			window.Close();
		}
	}
}
