// Stand-in for the shell framework's helper libraries: window handles (Sage.UI.WindowsAPI),
// themes (Sage.UI.Themes), paths (Sage.Configuration), logging and argument checks
// (Sage.Diagnostics) and the shell's message board (Sage.Messaging).
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Sage.UI.WindowsAPI
{
	/// <summary>
	/// An IWin32Window over a native window handle.
	/// </summary>
	public class Win32Window : IWin32Window
	{
		private readonly IntPtr _handle;

		public Win32Window(int handle)
		{
			_handle = new IntPtr(handle);
		}

		public IntPtr Handle { get { return _handle; } }
	}
}

namespace Sage.UI.Themes
{
	public class Theme
	{
		private readonly Color _toolBarBackColor;

		public Theme(Color toolBarBackColor)
		{
			_toolBarBackColor = toolBarBackColor;
		}

		public Color ToolBarBackColor { get { return _toolBarBackColor; } }
	}

	/// <summary>
	/// The colours of a content window's tool bar in a theme.
	/// </summary>
	public class ContentWindowToolBarTheme
	{
		private readonly Theme _theme;

		public ContentWindowToolBarTheme(Theme theme)
		{
			_theme = theme;
		}

		public Color BackColor { get { return _theme.ToolBarBackColor; } }
	}
}

namespace Sage.Configuration
{
	public static class Paths
	{
		/// <summary>
		/// Expands environment variables and returns the full path.
		/// </summary>
		public static string ResolveUrl(string path)
		{
			return Path.GetFullPath(Environment.ExpandEnvironmentVariables(path));
		}
	}
}

namespace Sage.Diagnostics
{
	public enum MessageType
	{
		Error
	}

	public static class EventLogger
	{
		/// <summary>
		/// Writes one line to standard error.
		/// </summary>
		public static void WriteMessage(string source, string message, MessageType type)
		{
			Console.Error.WriteLine("{0} {1}: {2}", type, source, message);
		}
	}

	public static class ArgumentValidator
	{
		public static void ValidateNonNullReference(object value, string name, string source)
		{
			if (value == null)
			{
				throw new ArgumentNullException(name, source + ": " + name + " must not be null.");
			}
		}

		public static void ValidateNonEmptyString(string value, string name, string source)
		{
			if (string.IsNullOrEmpty(value))
			{
				throw new ArgumentException(source + ": " + name + " must not be empty.", name);
			}
		}
	}
}

namespace Sage.Messaging
{
	public interface IMessageTargetWithReturn
	{
		string ReceiveMessage(string xmlTypeDescriptor, object argument);
	}

	/// <summary>
	/// Reads a message type descriptor, such as &lt;MessageType Id="DATA_FOLDER_CHANGED"/&gt;.
	/// </summary>
	public class MessageTypeDescriptorReader
	{
		private readonly string _messageId;

		public MessageTypeDescriptorReader(string xmlTypeDescriptor)
		{
			_messageId = (string)XElement.Parse(xmlTypeDescriptor).Attribute("Id");
		}

		public string MessageId { get { return _messageId; } }
	}

	public class SuccessResponse
	{
		public string Xml { get { return new XElement("Response", new XAttribute("Success", true)).ToString(); } }
	}

	/// <summary>
	/// The targets running now, by message id.
	/// </summary>
	public class TargetCache
	{
		private readonly Hashtable _targets = new Hashtable();

		public void AddRunningTarget(string messageId, IMessageTargetWithReturn target)
		{
			ArrayList targets = TargetsOf(messageId);
			if (!targets.Contains(target))
			{
				targets.Add(target);
			}
		}

		public void RemoveRunningTarget(string messageId, IMessageTargetWithReturn target)
		{
			TargetsOf(messageId).Remove(target);
		}

		internal ArrayList TargetsOf(string messageId)
		{
			if (!_targets.ContainsKey(messageId))
			{
				_targets[messageId] = new ArrayList();
			}

			return (ArrayList)_targets[messageId];
		}
	}

	public class MessageBoard
	{
		private readonly TargetCache _targetCache = new TargetCache();

		public TargetCache TargetCache { get { return _targetCache; } }

		/// <summary>
		/// Sends a message to each target running under its id and returns their responses.
		/// </summary>
		public string[] Send(string messageId, object argument)
		{
			string typeDescriptor = new XElement("MessageType", new XAttribute("Id", messageId)).ToString();
			// A copy, so that a target may unregister while it is called.
			ArrayList targets = new ArrayList(_targetCache.TargetsOf(messageId));
			string[] responses = new string[targets.Count];
			for (int i = 0; i < targets.Count; i++)
			{
				responses[i] = ((IMessageTargetWithReturn)targets[i]).ReceiveMessage(typeDescriptor, argument);
			}

			return responses;
		}
	}
}
