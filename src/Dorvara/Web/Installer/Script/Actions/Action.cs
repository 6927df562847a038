using System;
using System.Linq;
using System.IO;
using System.ComponentModel;

namespace Dorvara.Web.Installer.Script.Actions
{
	/// <summary>
	/// Represents an action that can be executed or undone during the installation process
	/// </summary>
	[System.Xml.Serialization.XmlInclude(typeof(Install))]
	public abstract class Action
	{
		public const string OKMessage = "OK";

		/// <summary>
		/// The temporary directory where the installation files were copied. 
		/// </summary>
		/// <value>Access through TemporaryDirectory property.</value>
		internal string temporaryDirectory = null;

		/// <summary>
		/// The temporary directory where the installation files were copied. 
		/// </summary>
		/// <remarks>
		/// This property will access the parent's property if it's not set at the current level. eventually it will
		/// access the Install objects property that gets the value during the installation process.
		/// </remarks>
		internal string TemporaryDirectory
		{
			get
			{
				// A locally set directory wins; otherwise the lookup climbs the parent chain and
				// yields null when no level has one.
				if (temporaryDirectory != null)
					return temporaryDirectory;
				else if (Parent == null)
					return null;
				else
					return Parent.TemporaryDirectory;
			}
		}

		/// <summary>
		/// Returned a fully qualified DirectoryInfo representing the directory replaced of the passed relative path.
		/// </summary>
		/// <param name="relativeDirectory">Relative directory, e.g. Setup.exe, ..\*.scr, etc</param>
		/// <param name="usingTemporaryDirectory">This is set to true if the provided path needed to use the temporary directory.</param>
		internal DirectoryInfo GetAbsoluteDirectory(string relativeDirectory, out bool usingTemporaryDirectory)
		{
			if (relativeDirectory == null)
				throw new ArgumentNullException("relativeDirectory");

			// Only relative paths are expected; the check is active in debug builds only.
			System.Diagnostics.Debug.Assert(System.IO.Path.IsPathRooted(relativeDirectory) == false);

			// The file part is dropped, so "Setup.exe" gives an empty directory and "..\a\b.scr"
			// gives "..\a".
			string directory = Path.GetDirectoryName(relativeDirectory);

			// Paths containing "Install" or starting with ".." are used as given; all others are
			// placed under the temporary directory.
			usingTemporaryDirectory = !directory.Contains("Install") && !directory.StartsWith("..");

			// Returns null rather than throwing when the temporary directory is needed but
			// unknown; callers must handle a null result.
			if (usingTemporaryDirectory && TemporaryDirectory == null) // for an uninstall case when we don't know the temporary directory
				return null;

			// Example: "Files\x.dll" with a temporary directory of "C:\Tmp" gives "C:\Tmp\Files".
			string absoluteDirectory = (!usingTemporaryDirectory) ? directory : Path.Combine(TemporaryDirectory, directory);

			return new DirectoryInfo(absoluteDirectory);
		}

		/// <summary>
		/// Executes the action.
		/// </summary>
		public abstract void Execute();

		/// <summary>
		/// Optionally undoes the executed changes in reverse order.
		/// </summary>
		public abstract void Undo();

		/// <summary>
		/// The group that an action is in
		/// </summary>
		private ActionGroup parent = null;

		/// <summary>
		/// The group that an action is in
		/// </summary>
		/// <value>Access through Parent property</value>
		[System.Xml.Serialization.XmlIgnore]
		internal ActionGroup Parent
		{
			get { return parent; }
			set { parent = value; }
		}

		/// <summary>
		/// The root installer that was instatiated when Main is reached
		/// </summary>
		/// <value>Access through Root property</value>
		private Install root = null;

		/// <summary>
		/// The root installer that was instatiated when Main is reached
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public Install Root
		{
			get { return root; }
			set { root = value; }
		}

		/// <summary>
		/// Replaces any installer variables in the text.
		/// </summary>
		/// <param name="str">The String to replace</param>
		/// <returns>Returns the string with the variables replaced</returns>
		internal virtual string ReplaceVariables(string str)
		{
			// The base class performs no replacement itself; it hands the text to the parent
			// group, and returns it unchanged when there is no parent.
			if (str == null)
				return str;
			else if (Parent != null)
				return Parent.ReplaceVariables(str);
			else
				return str;
		}

		/// <summary>
		/// Determines whether or not this action gets executed in undo as well (e.g. if we are launching an application, don't complain if something goes wrong with the undo)
		/// </summary>
		/// <value>The execute undo.</value>
		[System.Xml.Serialization.XmlAttribute]
		[DefaultValue(false)]
		public bool ExecuteUndo
		{
			// Left out of the XML when false because of the default value.
			get
			{
				return executeUndo;
			}
			set
			{
				executeUndo = value;
			}
		}
		/// <summary>
		/// The execute undo
		/// </summary>
		private bool executeUndo = false;

		/// <summary>
		/// If true, no status is reported for this operation
		/// </summary>
		/// <value><c>true</c> if quiet; otherwise, <c>false</c>.</value>
		[System.Xml.Serialization.XmlAttribute]
		[DefaultValue(false)]
		public bool Quiet
		{
			get
			{
				return quiet;
			}
			set
			{
				quiet = value;
			}
		}
		/// <summary>
		/// The quiet
		/// </summary>
		private bool quiet = false;

		/// <summary>
		/// Gets or sets the execute during.
		/// </summary>
		/// <value>The execute during.</value>
		[System.Xml.Serialization.XmlAttribute]
		[DefaultValue(ExecuteDuringEvent.InstallMainThread)]
		public ExecuteDuringEvent ExecuteDuring
		{
			// Default value InstallMainThread matches the attribute so it is omitted from the XML;
			// the field itself starts at the enum's zero value.
			get { return executeDuring; }
			set { executeDuring = value; }
		}
		/// <summary>
		/// The execute during
		/// </summary>
		private ExecuteDuringEvent executeDuring;

		/// <summary>
		/// Gets the execute message.
		/// </summary>
		/// <value>The execute message.</value>
		[System.Xml.Serialization.XmlIgnore]
		internal virtual string ExecuteMessage
		{
			// Null means no execute message; derived actions override this to report status.
			get { return null; }
		}

		/// <summary>
		/// Gets the undo message.
		/// </summary>
		/// <value>The undo message.</value>
		[System.Xml.Serialization.XmlIgnore]
		internal virtual string UndoMessage
		{
			get { return null; }
		}
	}
}
