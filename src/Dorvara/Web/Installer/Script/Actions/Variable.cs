using System;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.IO;
using System.ComponentModel;
using Dorvara.Annotations;
using System.Xml.Serialization;

namespace Dorvara.Web.Installer.Script.Actions {
	// A variable
	public sealed class Variable {
		// Used to locate and evaluate a user input variable
		[XmlIgnore]
		internal ActionGroup owner;

		// Variable source
		SourceType m_Source = SourceType.None;

		// The type of user control
		UserControlType m_UserControl = UserControlType.None;

		// If the user has changed the user control variable
		internal bool userControlChanged = false;

		// If this should be used for web controlled installations
		bool m_WebControl = false;

		// Recursion trap
		bool m_ReadingValue = false;

		// The variable value. If this is not set, it will be obtained once from the variable source
		string m_Value = null;

		// Changes the directory
		string m_ChangeDirectory = null;

		// Renames value
		Renamer m_Rename;

		// The name of the variable
		string m_Name = null;

		// Source key
		string m_SourceKey = null;

		// The error text to display
		string m_ErrorText = null;

		// Manual entry text
		string m_ManualEntryText = null;

		// The label to show on the user interface
		string m_UserLabel = null;

		// The condition for enabling this variable
		string m_Condition = null;

		// Represents how the variable should be found
		public enum SourceType {
			None,
			Registry,
			SystemDirectory,
			Condition,
			Evaluate,
			FileLastModifiedDate,
		}

		// Represents user interface controls used to ask a user for this variable
		public enum UserControlType {
			None,
			Label,
			BrowseFile,
			BrowseDirectory,
			Textbox,
			Checkbox
		}

		// Creates a variable (the XML serializer uses the parameterless form)
		public Variable() {
		}

		// Creates a variable
		public Variable(string name, string value) {
			Name = name;
			m_Value = value;
		}

		static readonly Regex sm_RegistryValueRegex = new Regex(@"^(.*?)=(.*)$", RegexOptions.Compiled);

		// Used to rename values
		public sealed class Renamer {
			string m_Find;
			string m_Replace;

			[XmlAttribute]
			public string Find {
				get { return m_Find; }
				set { m_Find = value; }
			}

			[XmlAttribute]
			public string Replace {
				get { return m_Replace; }
				set { m_Replace = value; }
			}

			internal string Apply(string value) {
				return Regex.Replace(value, Find, Replace);
			}
		}

		public Renamer Rename {
			get { return m_Rename; }
			set { m_Rename = value; }
		}

		// Used to change to a different directory
		public string ChangeDirectory {
			get { return m_ChangeDirectory; }
			set { m_ChangeDirectory = value; }
		}

		void EnsureTrailingBackslash() {
			if (m_Value == null || m_Value == string.Empty)
				return;
			if (!m_Value.EndsWith(@"\"))
				m_Value += @"\";
		}

		void PerformDirectoryAdjustment() {
			if (ChangeDirectory == null || m_Value == null || m_Value == string.Empty)
				return;

			EnsureTrailingBackslash();

			// Resolves ChangeDirectory relative to the value by briefly switching the process
			// working directory; the old directory is restored afterwards.
			string currentDirectory = Directory.GetCurrentDirectory();
			Directory.SetCurrentDirectory(m_Value);
			m_Value = Path.GetFullPath(ChangeDirectory);

			// Ensures that we navigate back correctly and consistently in the document structure, a bit in the dark why we need to do this, though
			EnsureTrailingBackslash();

			Directory.SetCurrentDirectory(currentDirectory);
		}

		// The variable name
		[XmlAttribute]
		public string Name {
			get { return m_Name; }
			set { m_Name = value; }
		}

		// Represents how the source should be found, use None if the Variable.Value should be used statically
		[XmlAttribute, DefaultValue(SourceType.None)]
		public SourceType Source {
			get { return m_Source; }
			set { m_Source = value; }
		}

		// The source key used to find the source, when the source type is Registry, this should be a registry key
		[XmlAttribute]
		public string SourceKey {
			get { return m_SourceKey; }
			set { m_SourceKey = value; }
		}

		// Error text displayed when a variable cannot be found
		public string ErrorText {
			get { return m_ErrorText; }
			set { m_ErrorText = value; }
		}

		// Manual entry text
		public string ManualEntryText {
			get { return m_ManualEntryText; }
			set { m_ManualEntryText = value; }
		}

		// The type of user control to use
		[XmlAttribute, DefaultValue(UserControlType.None)]
		public UserControlType UserControl {
			get { return m_UserControl; }
			set {
				m_UserControl = value;
				userControlChanged = true;
			}
		}

		[XmlAttribute, DefaultValue(false)]
		public bool WebControl {
			get { return m_WebControl; }
			set { m_WebControl = value; }
		}

		// The label to show on the user interface
		[XmlAttribute]
		public string UserLabel {
			get { return m_UserLabel; }
			set { m_UserLabel = value; }
		}

		// Condition for enabling the variable
		[XmlAttribute]
		public string Condition {
			get { return m_Condition; }
			set { m_Condition = value; }
		}

		// Evaluates the variable's condition
		public bool IsConditionMet() {
			if (Condition == null)
				return true;

			Condition condition = new Condition(Condition);
			condition.owningGroup = owner;
			condition.owningInstall = owner.Root;
			return condition.Evaluate(false);
		}

		// Recurse into the registry until a value can be recovered
		static RegistryKey ReadRegistryKeyRecurse(RegistryKey parentKey, ref string registryPath) {
			// Find the first path separator
			int pathSeparatorPosition = registryPath.IndexOf(@"\\");

			if (pathSeparatorPosition == -1) // No further separators, return current key
				return parentKey;

			// Figure out the next key
			string subKey = registryPath.Substring(0, pathSeparatorPosition);

			// Figure out the remaining path
			registryPath = registryPath.Substring(pathSeparatorPosition + 2, registryPath.Length - pathSeparatorPosition - 2);

			// Do we have an optional version?
			Match match = sm_RegistryValueRegex.Match(subKey);
			if (!match.Success)
				throw new ApplicationException("Invalid subkey format found '" + subKey + "'.");

			subKey = match.Groups[1].Value;
			string subKeyValue = match.Groups[2].Value;

			// Look in the sub-sub keys
			string[] subSubKeyNames = parentKey.GetSubKeyNames();
			foreach (string subSubKeyName in subSubKeyNames)
				if (Regex.IsMatch(subSubKeyName, "^" + subKey + "$", RegexOptions.IgnoreCase)) {
					RegistryKey subKeyObject = parentKey.OpenSubKey(subSubKeyName);

					// If no specific version is required or we match the version, dig further
					if (subKeyValue == string.Empty || VersionMatchIn(subKeyObject, subKeyValue)) {
						RegistryKey foundKey = ReadRegistryKeyRecurse(subKeyObject, ref registryPath);
						if (foundKey != subKeyObject)
							subKeyObject.Close();
						return foundKey;
					}
					subKeyObject.Close();
				}

			// This was a dead-end
			return null;
		}

		// Asserts that a particular value name is matched in the registry
		static bool VersionMatchIn(RegistryKey key, string value) {
			// Expects "name=value"; without '=' the index [1] throws.
			string[] valueData = value.Split(new char[] { '=' });
			string valueName = valueData[0];
			string valueValue = valueData[1];

			// Only tests of the form "@name=value" can match; any other form always fails.
			if (valueName[0] == '@') {
				valueName = valueName.Substring(1);

				string[] subKeyValueNames = key.GetValueNames();
				foreach (string existingValueName in subKeyValueNames)
					if (Regex.IsMatch(existingValueName, "^" + valueName + "$", RegexOptions.IgnoreCase) && Regex.IsMatch(key.GetValue(existingValueName).ToString(), "^" + valueValue + "$", RegexOptions.IgnoreCase))
						return true;
			}

			return false;
		}

		// Retrieves the value of the variable, does caching and processing of the source
		[XmlAttribute]
		public string Value {
			get {
				// Recursion trap
				if (m_ReadingValue)
					return null;

				m_ReadingValue = true;

				try {
					// Get the value from a source
					if (m_Value == null && owner != null) {
						switch (Source) {
							case SourceType.Registry:
								if (!owner.Root.CollectingOfflineInstallerFiles && !owner.Root.SavingOfflineInstallerScript) {
									RegistryKey rootKey = null;

									if (SourceKey.StartsWith(Registry.ClassesRoot.Name))
										rootKey = Registry.ClassesRoot;
									else if (SourceKey.StartsWith(Registry.CurrentUser.Name))
										rootKey = Registry.CurrentUser;
									else if (SourceKey.StartsWith(Registry.LocalMachine.Name))
										rootKey = Registry.LocalMachine;
									else if (SourceKey.StartsWith(Registry.Users.Name))
										rootKey = Registry.Users;
									else if (SourceKey.StartsWith(Registry.CurrentConfig.Name))
										rootKey = Registry.CurrentConfig;
									else {
										m_ReadingValue = false;
										throw new ArgumentException("Invalid registry key specified in " + SourceKey);
									}

									// Skips the root name plus two characters, matching the
									// doubled-backslash separator after it, e.g.
									// "HKEY_LOCAL_MACHINE\\Software" leaves "Software".
									string registryPath = SourceKey.Substring(rootKey.Name.Length + 2);

									using (RegistryKey key = ReadRegistryKeyRecurse(rootKey, ref registryPath)) {
										if (key != null) {
											RegistryKey subKey = key.OpenSubKey(registryPath);

											// The last segment is tried as a subkey first, whose
											// default value is used; otherwise it is read as a value
											// name on the key.
											object subKeyValue = subKey != null ? subKey.GetValue(string.Empty) : key.GetValue(registryPath);
											if (subKey != null)
												subKey.Close();

											m_Value = subKeyValue != null ? subKeyValue.ToString() : null;
										}
									}
								}
								break;

							case SourceType.SystemDirectory:
								if (!owner.Root.CollectingOfflineInstallerFiles && !owner.Root.SavingOfflineInstallerScript)
									m_Value = Environment.GetFolderPath((Environment.SpecialFolder)Enum.Parse(typeof(Environment.SpecialFolder), SourceKey));
								break;

							case SourceType.Condition:
								// Do not compute the value, it can contain variables that should be evaluated later, not now
								if (owner.Root.SavingOfflineInstallerScript) {
									m_ReadingValue = false;
									return null;
								}

								// For now we assume true if we are constructing the file list
								if (owner.Root.CollectingOfflineInstallerFiles) {
									m_ReadingValue = false; 
									// Not cached, so the condition is evaluated for real once
									// collection ends.
									return Installer.s_ConditionTrue;
								}

								Condition condition = new Condition(SourceKey);
								condition.owningGroup = owner;
								// Condition is built without owningInstall here, unlike IsConditionMet.
								m_Value = condition.Evaluate(owner.Root.Undoing) ? Installer.s_ConditionTrue : Installer.s_ConditionFalse;
								break;

							case SourceType.Evaluate:
								// Do not compute the value, it can contain variables that should be evaluated later, not now
								if (owner.Root.SavingOfflineInstallerScript) {
									m_ReadingValue = false;
									return null;
								}

								// For now we assume true if we are constructing the file list
								if (owner.Root.CollectingOfflineInstallerFiles) {
									m_ReadingValue = false;
									return Installer.s_ConditionTrue;
								}

								m_Value = ScriptEvaluator.EvaluateString(owner != null ? owner.ReplaceVariables(SourceKey) : SourceKey);
								break;

							case SourceType.FileLastModifiedDate:
								if (!owner.Root.CollectingOfflineInstallerFiles && !owner.Root.SavingOfflineInstallerScript)
									m_Value = File.GetLastWriteTime(owner.ReplaceVariables(SourceKey)).ToString(System.Globalization.CultureInfo.InvariantCulture);
								break;
						}
						// Rename is applied before the directory change, so ChangeDirectory acts on
						// the renamed value.
						if (m_Value != null) {
							if (Rename != null)
								m_Value = Rename.Apply(m_Value);

							// Adjust the directory of parent directory
							if (ChangeDirectory != null)
								PerformDirectoryAdjustment();
						}
					}
				} catch {
					// A source that throws must not leave the recursion trap set
					m_ReadingValue = false;
					throw;
				}
				
				m_ReadingValue = false; // Stop recursion

				return m_Value;
			}
			set { m_Value = value; }
		}

		// Gets the value of the variable and replaces variables used inside of it
		public string GetExpandedValue() {
			return owner.ReplaceVariables(Value);
		}
	}


}
