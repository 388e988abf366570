/*
 * Tests for choosing, validating and opening a report as a task. They check how the validation
 * form ends, the worker's error message for each kind of bad file, the task's names, type
 * description and icon, and the content window it opens from the cached report. MissingWindowTask
 * keeps the base task's setup but names a window type that does not exist, so it shows both what
 * the factory will not claim and how Open fails.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Sage.Business.Reporting;
using Xunit;

namespace Sage.UI.AppShell.Tests
{
	/// <summary>
	/// Picking, validating and opening a report.
	/// </summary>
	public class TaskTests : Fixture
	{
		/// <summary>
		/// A task whose content window type does not exist.
		/// </summary>
		private class MissingWindowTask : CrystalReportTask
		{
			protected override void InitializeDefaultWindowType()
			{
				base.InitializeDefaultWindowType();
				// The type is replaced after the base call, so only the type name differs;
				// Assembly.CreateInstance returns null for an unknown type.
				_contentWindowType = "Sage.UI.AppShell.MissingWindow";
			}
		}

		[Fact]
		public void TheValidationFormEndsOkWithATaskNamedByTheReportTitle()
		{
			ReportValidationForm form = new ReportValidationForm(Shell);
			form.ReportFile = Write("r.rpt", "[Report]", "Title=Quarterly Sales", "Table=Orders");

			Assert.Equal(DialogResult.OK, form.ShowDialog());
			Assert.Equal("Quarterly Sales", form.ValidatedReportTask.ShortName);
		}

		[Fact]
		public void TheValidationFormAbortsOnABadFileWithAMessageTitledByTheShell()
		{
			ReportValidationForm form = new ReportValidationForm(Shell);
			string notes = Write("notes.txt", "not a report");
			form.ReportFile = notes;
			// Once warm, the worker refuses the file before the form's Load has returned.
			Validate(notes);

			// Abort, with no task and exactly one message box, whose title is the shell's Name.
			Assert.Equal(DialogResult.Abort, form.ShowDialog());
			Assert.Null(form.ValidatedReportTask);
			Assert.Equal(new[] { "Test Shell" }, MessageBoxTitles);
		}

		[Fact]
		public void TheWorkerRefusesFilesThatAreNotPlainReports()
		{
			// Its first line is not "[Report]", so Report.Load returns false.
			Assert.Equal(Strings.ReportDoesNotUseCrystalReportsFormat, Validate(Write("notes.txt", "not a report")).ErrorMessage);

			string withParameters = Write("p.rpt", "[Report]", "Parameter=Year");
			// One Parameter line gives a parameter count of 1, which the worker refuses.
			Assert.Equal(string.Format(Strings.ReportContainsParameters, withParameters), Validate(withParameters).ErrorMessage);

			string broken = Write("b.rpt", "[Report]", "Chart=Pie");
			ReportValidatorWorker worker = Validate(broken);
			Assert.Equal(string.Format(Strings.ReportCouldNotBeOpenedFormat, broken, "Line 2 is not a report line: Chart=Pie"), worker.ErrorMessage);
			Assert.Null(worker.ReportTask);
		}

		[Fact]
		public void AReportWithoutATitleIsNamedAfterItsFile()
		{
			// "Title=" leaves an empty ReportTitle, so the name falls back to the file name
			// without its extension.
			Assert.Equal("Untitled", Validate(Write("Untitled.rpt", "[Report]", "Title=")).ReportTask.ShortName);
		}

		[Fact]
		public void TheFactoryClaimsOnlyItsOwnTaskTypeAndCarriesTheEmbeddedIcon()
		{
			CrystalUserSelectTaskFactory factory = new CrystalUserSelectTaskFactory();
			factory.Initialize(Shell);

			Assert.Equal(16, factory.Icon.Width);
			Assert.True(factory.IsFactoryTypeofTask(new CrystalReportTask()));
			// MissingWindowTask derives from CrystalReportTask, yet it is not claimed.
			Assert.False(factory.IsFactoryTypeofTask(new MissingWindowTask()));
		}

		[Fact]
		public void TheTaskIsNamedAfterItsDocumentAndOpensAViewerWindowWithTheCachedReport()
		{
			string file = Write("Sales.rpt", "[Report]", "Title=Quarterly Sales");
			Report report = new Report();
			report.Load(file);
			CrystalReportTask task = new CrystalReportTask();
			task.Initialize(Shell, file);
			// Set before Open, so the window receives this same Report object, which the
			// Assert.Same below checks.
			task.ReportCache = report;

			Assert.Equal("Sales", task.ShortName);
			Assert.Equal("Sales.rpt", task.LongName);
			Assert.Equal(string.Format(Strings.CrystalReportFormat, Path.GetFullPath(file)), task.TypeDescription);
			Assert.Equal(1, task.IconIndex);

			IContentWindow window = task.Open();
			Assert.Same(report, ((CrystalReportViewerWindow)window).ReportCache);
			Assert.Equal(file, window.GetDocumentName());
			// Open has registered the window in the shell's ContentWindows under its ID.
			Assert.Same(window, Shell.ContentWindows.Item(window.ID));

			MissingWindowTask missing = new MissingWindowTask();
			missing.Initialize(Shell, file);
			Assert.Throws<InvalidOperationException>(() => missing.Open());
		}
	}
}
