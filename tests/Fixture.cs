/*
 * Gives each test an AppShell with ID "T" and Name "Test Shell", a new temporary folder that
 * Dispose deletes, and a Log that receives everything written to standard error. A WinForms timer
 * closes any message box that appears and records its title, so tests can check what would have
 * been shown to the user. The helpers write files into the folder, point the shell's DataFolder at
 * a subfolder, run a validation worker to the end, pump the message loop until a condition holds,
 * and find the form and viewer behind a content window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CrystalDecisions.Windows.Forms;
using Sage.UI.Themes;
using Xunit;

// The forms run on the test's thread, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sage.UI.AppShell.Tests
{
	/// <summary>
	/// Each test's shell, its own folder of files, the log and the message boxes it closed.
	/// </summary>
	public abstract class Fixture : IDisposable
	{
		/// <summary>
		/// The icon names are in this order so that IndexOfIcon("Report") returns 1, the IconIndex
		/// the task test expects.
		/// </summary>
		protected readonly AppShell Shell = new AppShell("T", "Test Shell", new Theme(Color.Khaki), "Task", "Report");
		/// <summary>
		/// A new GUID-named folder for each test, so no test sees another's files.
		/// </summary>
		protected readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
		protected readonly List<string> MessageBoxTitles = new List<string>();
		protected readonly StringWriter Log = new StringWriter();
		private readonly TextWriter _error = Console.Error;
		private readonly System.Windows.Forms.Timer _messageBoxCloser = new System.Windows.Forms.Timer();

		protected Fixture()
		{
			// The synchronized wrapper serializes writes from any thread into Log.
			Console.SetError(TextWriter.Synchronized(Log));
			_messageBoxCloser.Tick += delegate
			{
				// The timer ticks only while a message loop runs, as in ShowDialog or Pump;
				// ToArray is needed because closing a form changes Application.OpenForms while it
				// is being enumerated.
				foreach (Form box in Application.OpenForms.Cast<Form>().Where(form => form.GetType().Name.Contains("MessageBox")).ToArray())
				{
					// InvokeRequired means the box belongs to another thread, so a marker is
					// recorded in place of its title and any test that compares titles fails.
					MessageBoxTitles.Add(box.InvokeRequired ? "shown off the UI thread" : box.Text);
					box.Close();
				}
			};
			_messageBoxCloser.Start();
		}

		protected string Write(string name, params string[] lines)
		{
			string path = Path.Combine(Folder, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllLines(path, lines);
			return path;
		}

		protected void SetDataFolder(string name)
		{
			Shell.GlobalDataStore.SetData(Shell.ID + "DataFolder", Path.Combine(Folder, name));
		}

		internal ReportValidatorWorker Validate(string file)
		{
			ReportValidatorWorker worker = new ReportValidatorWorker(false, Shell, file);
			ManualResetEvent completed = new ManualResetEvent(false);
			// The handler is attached before Exec so that an early completion is not missed;
			// WaitOne returns false after ten seconds, which fails the assertion.
			worker.ValidationCompleted += delegate { completed.Set(); };
			worker.Exec();
			Assert.True(completed.WaitOne(10000));
			return worker;
		}

		/// <summary>
		/// Pumps the message loop until done or ten seconds have passed.
		/// </summary>
		protected static bool Pump(Func<bool> done)
		{
			DateTime end = DateTime.Now.AddSeconds(10);
			while (!done() && DateTime.Now < end)
			{
				// DoEvents lets the timer and queued callbacks run; the sleep keeps the loop from
				// spinning, and the final call to done reports the state at the timeout.
				Application.DoEvents();
				Thread.Sleep(10);
			}

			return done();
		}

		internal static InternalReportWindow FormOf(IContentWindow window)
		{
			// GetWindow returns the native handle as an int, and FromHandle maps it back to the
			// managed form.
			return (InternalReportWindow)Control.FromHandle(new IntPtr(window.GetWindow()));
		}

		internal static CrystalReportViewer ViewerOf(IContentWindow window)
		{
			return FormOf(window).Controls.OfType<CrystalReportViewer>().Single();
		}

		public void Dispose()
		{
			// The timer is disposed first so it stops closing forms, then standard error is
			// restored and the folder is deleted with everything in it.
			_messageBoxCloser.Dispose();
			Console.SetError(_error);
			Directory.Delete(Folder, true);
		}
	}
}
