// Example host: plays the desktop shell's part to start the plug-in, and no more. It creates the
// shell stand-in, keeps its command line's name=value arguments as the shell's global data, and
// opens the tasks that the plug-in's factory selects in tabs.
using System;
using System.Drawing;
using System.Windows.Forms;
using Sage.UI.Themes;

namespace Sage.UI.AppShell.ExampleHost
{
	public class MainWindow : Form
	{
		private readonly AppShell _shell = new AppShell("Host", "Report Host", new Theme(Color.AliceBlue), "Report");
		private readonly CrystalUserSelectTaskFactory _factory = new CrystalUserSelectTaskFactory();
		private readonly TabControl _tabs = new TabControl();

		[STAThread]
		public static void Main(string[] args)
		{
			Application.Run(new MainWindow(args));
		}

		/// <summary>
		/// Arguments such as DataFolder=..., UserID=..., Password=..., LastCrystalReportLocation=...
		/// go to the shell's global data; DefaultFolder=... goes to the factory.
		/// </summary>
		public MainWindow(string[] args)
		{
			foreach (string arg in args)
			{
				int separator = arg.IndexOf('=');
				string name = arg.Substring(0, separator);
				string value = arg.Substring(separator + 1);
				if (name == "DefaultFolder")
				{
					_factory.DefaultFolder = value;
				}
				else
				{
					_shell.GlobalDataStore.SetData(_shell.ID + name, value);
				}
			}

			_factory.Initialize(_shell);

			MenuStrip menu = new MenuStrip();
			menu.Items.Add("Open " + _factory.TaskTypeDescription + "...", _factory.Icon.ToBitmap(), OpenTask);
			menu.Items.Add("Data Folder...", null, ChangeDataFolder);
			menu.Items.Add("Refresh", null, RefreshTask);
			menu.Items.Add("Close", null, CloseTask);
			_tabs.ImageList = new ImageList();
			_tabs.ImageList.Images.Add(_factory.Icon);
			_tabs.Dock = DockStyle.Fill;
			_tabs.SelectedIndexChanged += delegate { ShowTitle(); };
			Controls.Add(_tabs);
			Controls.Add(menu);
			MainMenuStrip = menu;
			ClientSize = new Size(800, 600);
			ShowTitle();
		}

		/// <summary>
		/// The task and content window of the selected tab, or null.
		/// </summary>
		private Tuple<TaskReference, IContentWindow> Current
		{
			get { return _tabs.SelectedTab == null ? null : (Tuple<TaskReference, IContentWindow>)_tabs.SelectedTab.Tag; }
		}

		private void ShowTitle()
		{
			Text = (string)_shell.ApplicationInfo.GetPropertyValue("Name");
			if (Current != null)
			{
				Text += " - " + Current.Item1.TypeDescription;
			}
		}

		private void OpenTask(object sender, EventArgs e)
		{
			TaskReference task = (TaskReference)_factory.SelectTask(Handle);
			if (task != null)
			{
				IContentWindow window = task.Open();
				Form form = (Form)Control.FromHandle(new IntPtr(window.GetWindow()));
				form.TopLevel = false;
				form.Dock = DockStyle.Fill;
				TabPage page = new TabPage(task.ShortName);
				page.ImageIndex = _factory.IsFactoryTypeofTask(task.Task) ? 0 : -1;
				page.Tag = Tuple.Create(task, window);
				page.Controls.Add(form);
				_tabs.TabPages.Add(page);
				_tabs.SelectedTab = page;
				window.Show();
			}
		}

		private void ChangeDataFolder(object sender, EventArgs e)
		{
			FolderBrowserDialog dialog = new FolderBrowserDialog();
			dialog.SelectedPath = _shell.GlobalDataStore.GetData(_shell.ID + "DataFolder") as string;
			if (dialog.ShowDialog(this) == DialogResult.OK)
			{
				_shell.GlobalDataStore.SetData(_shell.ID + "DataFolder", dialog.SelectedPath);
				_shell.LocalMessageBoard.Send("DATA_FOLDER_CHANGED", null);
			}
		}

		private void RefreshTask(object sender, EventArgs e)
		{
			IReportCache cache = Current == null ? null : Current.Item1.Task as IReportCache;
			if (cache != null)
			{
				cache.Refresh();
			}
		}

		private void CloseTask(object sender, EventArgs e)
		{
			IContentWindow window = Current == null ? null : Current.Item2;
			if (window != null && window.CanClose())
			{
				window.Close();
				_shell.ContentWindows.Remove(window.ID);
				_tabs.TabPages.Remove(_tabs.SelectedTab);
			}
		}
	}
}
