/*
 * Applies a list of text edits to one or more files on disk and can reverse them. Execute collects
 * target files from the single FilePath and the FilePaths list, expanding wildcards, then passes
 * each file's text through every TextAction in turn and writes the result back. Undo walks the
 * ModifiedFilePaths list that Execute built and runs the actions' Undo in reverse order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Linq;

namespace Dorvara.Web.Installer.Script.Actions {
	public sealed class ModifyTextFile : Action {
		string m_FilePath;
		List<string> m_ModifiedFilePaths;
		FilePaths m_FilePaths;
		TextAction[] m_Actions;

		// Single file path, kept for backwards compatibility; FilePaths should be used instead
		[XmlAttribute]
		public string FilePath {
			get { return m_FilePath; }
			set { m_FilePath = value; }
		}

		public string ResolveFilePath() {
			return Parent.ReplaceVariables(FilePath);
		}

		public List<string> ModifiedFilePaths {
			get { return m_ModifiedFilePaths; }
			set { m_ModifiedFilePaths = value; }
		}

		/// <summary>
		/// Only the file-name part may hold wildcards: for C:\site\*.config every matching file in
		/// C:\site is added. A missing directory adds nothing, and a file reached by two paths is
		/// listed once.
		/// </summary>
		void AddFilesToModify(string path) {
			string directory = Path.GetDirectoryName(path);
			string fileName = Path.GetFileName(path);

			// First expand possible wildcards
			if (Directory.Exists(directory))
				foreach (string filePath in Directory.GetFiles(directory, fileName))
					// Add to complete list, once
					if (!ModifiedFilePaths.Contains(filePath))
						ModifiedFilePaths.Add(filePath);
		}

		// Executes the action
		public override void Execute() {
			if (Root.CollectingOfflineInstallerFiles)
				return;

			ModifiedFilePaths = new List<string>();

			// Backwards compatibility
			if (ResolveFilePath() != null)
				AddFilesToModify(ResolveFilePath());

			if (FilePaths != null && FilePaths.Paths != null)
				foreach (string path in FilePaths.Paths)
					AddFilesToModify(Parent.ReplaceVariables(path));

			foreach (var filePath in ModifiedFilePaths) {
				// Load
				string text = File.ReadAllText(filePath);

				// Modify
				if (Actions != null) {
					// Actions are chained, so each one receives the text left by the action before
					// it. With no actions the file is read but not rewritten.
					foreach (TextAction action in Actions) {
						action.SetText(text);
						action.Execute();
						text = action.GetText();
					}

					// Save
					File.WriteAllText(filePath, text);
				}
			}
		}

		[XmlIgnore]
		internal override string ExecuteMessage {
			get {
				string message = "Modifying a set of ";

				// The count is of path patterns, not of matched files: two patterns that match
				// five files give '2 text file(s)'.
				if (FilePaths == null || FilePaths.Paths == null)
					message += ResolveFilePath();
				else
					message += FilePaths.Paths.Length + " text file(s)";

				return message;
			}
		}

		// Undoes the action
		public override void Undo() {
			string fileText;

			foreach (var filePath in ModifiedFilePaths) {
				// Load
				fileText = File.ReadAllText(filePath);

				// Undo modification
				if (Actions != null) {
					// Reverse order undoes the last edit first, so each action sees the text as it
					// left it.
					foreach (TextAction action in Enumerable.Reverse(Actions)) {
						action.SetText(fileText);
						action.Undo();
						fileText = action.GetText();
					}

					// Save
					File.WriteAllText(filePath, fileText);
				}
			}
		}

		// Paths to multiple files
		public FilePaths FilePaths {
			get { return m_FilePaths; }
			set { m_FilePaths = value; }
		}

		// Text actions
		[XmlElement("InsertText", typeof(InsertText))]
		[XmlElement("RemoveText", typeof(RemoveText))]
		public TextAction[] Actions {
			get { return m_Actions; }
			set { m_Actions = value; }
		}
	}
}
