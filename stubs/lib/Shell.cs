// Stand-in for the desktop shell's framework (Sage.UI.AppShell): the shell interface and one
// class implementing it, content windows, tasks and task factories. Only what the plug-in and the
// example host call.
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using Sage.Messaging;
using Sage.UI.Themes;

namespace Sage.UI.AppShell
{
	public interface IAppShell
	{
		string ID { get; }
		ImageManager ImageManager { get; }
		MessageBoard LocalMessageBoard { get; }
		ApplicationInfo ApplicationInfo { get; }
		ContentWindowCollection ContentWindows { get; }
		GlobalDataStore GlobalDataStore { get; }
		Theme Theme { get; }
	}

	/// <summary>
	/// The shell that the example host and the tests create.
	/// </summary>
	public class AppShell : IAppShell
	{
		private readonly string _id;
		private readonly ImageManager _imageManager;
		private readonly MessageBoard _localMessageBoard = new MessageBoard();
		private readonly ApplicationInfo _applicationInfo = new ApplicationInfo();
		private readonly ContentWindowCollection _contentWindows = new ContentWindowCollection();
		private readonly GlobalDataStore _globalDataStore = new GlobalDataStore();
		private readonly Theme _theme;

		public AppShell(string id, string name, Theme theme, params string[] iconNames)
		{
			_id = id;
			_applicationInfo.SetData("Name", name);
			_theme = theme;
			_imageManager = new ImageManager(iconNames);
		}

		public string ID { get { return _id; } }
		public ImageManager ImageManager { get { return _imageManager; } }
		public MessageBoard LocalMessageBoard { get { return _localMessageBoard; } }
		public ApplicationInfo ApplicationInfo { get { return _applicationInfo; } }
		public ContentWindowCollection ContentWindows { get { return _contentWindows; } }
		public GlobalDataStore GlobalDataStore { get { return _globalDataStore; } }
		public Theme Theme { get { return _theme; } }
	}

	/// <summary>
	/// The shell's images, by name.
	/// </summary>
	public class ImageManager
	{
		private readonly string[] _iconNames;

		public ImageManager(string[] iconNames)
		{
			_iconNames = iconNames;
		}

		/// <summary>
		/// Returns the 0-based index of the named icon, or -1.
		/// </summary>
		public int IndexOfIcon(string name)
		{
			return Array.IndexOf(_iconNames, name);
		}
	}

	/// <summary>
	/// Named values that the shell keeps for its plug-ins.
	/// </summary>
	public class GlobalDataStore
	{
		private readonly Hashtable _data = new Hashtable();

		public bool Contains(string name)
		{
			return _data.ContainsKey(name);
		}

		public object GetData(string name)
		{
			return _data[name];
		}

		public void SetData(string name, object value)
		{
			_data[name] = value;
		}
	}

	/// <summary>
	/// The shell application's own properties, such as its Name.
	/// </summary>
	public class ApplicationInfo : GlobalDataStore
	{
		public object GetPropertyValue(string name)
		{
			return GetData(name);
		}
	}

	/// <summary>
	/// The content windows that the shell shows, by ID.
	/// </summary>
	public class ContentWindowCollection
	{
		private readonly Hashtable _windows = new Hashtable();

		public void Add(IContentWindow window)
		{
			_windows[window.ID] = window;
		}

		public IContentWindow Item(string id)
		{
			return (IContentWindow)_windows[id];
		}

		public void Remove(string id)
		{
			_windows.Remove(id);
		}
	}

	public interface IContentWindow
	{
		string ID { get; }
		void Initialize(IAppShell appshell);
		void InitializeWithArguments(IAppShell appshell, string arguments);
		string GetDocumentName();
		int GetWindow();
		string GetName();
		int GetIcon();
		void Show();
		void Hide();
		bool CanClose();
		bool CanHide();
		void Close();
	}

	public interface ITask
	{
		string ShortName { get; }
		string TypeDescription { get; }

		/// <summary>
		/// Creates the task's content window and adds it to the shell's content windows.
		/// </summary>
		IContentWindow Open();
	}

	/// <summary>
	/// An ITask that forwards to the task it references.
	/// </summary>
	public class TaskReference : ITask
	{
		private readonly ITask _task;

		public TaskReference(ITask task)
		{
			_task = task;
		}

		public ITask Task { get { return _task; } }
		public string ShortName { get { return _task.ShortName; } }
		public string TypeDescription { get { return _task.TypeDescription; } }

		public IContentWindow Open()
		{
			return _task.Open();
		}
	}

	/// <summary>
	/// A task that shows one document in one content window.
	/// </summary>
	public abstract class SDIDocumentWindowTask : ITask
	{
		protected string _document;
		protected IAppShell _appshell;
		protected IContentWindow _contentWindow;
		protected string _contentWindowType;
		protected string _contentWindowAssembly;
		protected string _contentWindowCodeBase;
		protected int _iconIndex = -1;
		private string _shortName;
		private string _longName;

		public string Document { get { return _document; } }
		public string ShortName { get { return _shortName; } set { _shortName = value; } }
		public string LongName { get { return _longName; } set { _longName = value; } }
		public int IconIndex { get { return _iconIndex; } }
		public string TypeDescription { get { return GetTypeDescription(); } }

		protected abstract string DocumentAttributeName { get; }
		protected abstract string GetTypeDescription();
		protected abstract void InitializeDefaultWindowType();
		protected abstract void InitializeTask();
		protected abstract void InitializeContentWindow(IContentWindow window);
		protected abstract void SetDefaultIcon();

		public void Initialize(IAppShell appshell, string document)
		{
			_appshell = appshell;
			_document = document;
			InitializeDefaultWindowType();
			InitializeTask();
			SetDefaultIcon();
		}

		public IContentWindow Open()
		{
			// LoadFrom gives back the assembly already loaded from the same file, so the window is
			// of the very type the task casts to.
			Assembly assembly = Assembly.LoadFrom(Path.Combine(_contentWindowCodeBase, _contentWindowAssembly + ".dll"));
			IContentWindow window = (IContentWindow)assembly.CreateInstance(_contentWindowType);
			InitializeContentWindow(window);
			_appshell.ContentWindows.Add(window);
			return window;
		}
	}

	/// <summary>
	/// A factory that lets the user pick a task of its kind.
	/// </summary>
	public abstract class TaskCreatorBase
	{
		protected IAppShell _appshell;
		protected Icon _creatorIcon;

		public Icon Icon { get { return _creatorIcon; } }

		public abstract string TaskTypeDescription { get; }
		public abstract bool FileBasedTask { get; }
		public abstract string DefaultFolder { set; }
		public abstract bool IsFactoryTypeofTask(ITask task);
		public abstract ITask SelectTask(IntPtr parentWindowHandle);
		protected abstract void LoadIcon();

		public void Initialize(IAppShell appshell)
		{
			_appshell = appshell;
			LoadIcon();
		}
	}

	/// <summary>
	/// The hosted application's settings, read from the shell's global data under ID-prefixed keys.
	/// </summary>
	public class HostedAppSettings
	{
		private readonly IAppShell _appshell;

		public HostedAppSettings(IAppShell appshell)
		{
			_appshell = appshell;
		}

		public string LastCrystalReportLocation
		{
			get { return _appshell.GlobalDataStore.GetData(_appshell.ID + "LastCrystalReportLocation") as string; }
		}
	}
}
