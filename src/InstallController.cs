/*
 * Drives install and uninstall of a project for an InstallerHost, forwarding log, progress and
 * variable-dialog requests from the Install object to handlers registered on the controller.
 * Install either loads Install.data (offline) or asks the server which project and version to use,
 * wires the Install's events, and runs it. On success it copies the running executable into the
 * project's data folder, saves Install.data there and adds an Add/Remove Programs entry. Uninstall
 * needs the Install loaded by the repair-mode constructor; it undoes it and removes that entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Dorvara.Web.Installer;
using Dorvara.Web.Installer.Script.Actions;
using Microsoft.Win32;

public sealed class InstallController
{
	public enum LogLevel
	{
		Info,
		Error
	}

	/// <summary>
	/// Logger handlers return an object that Log hands back to the caller. Install and Uninstall
	/// pass that value as the data argument of a later Strings.Done message, pairing the completion
	/// with its start entry. With several handlers combined, only the last handler's return value
	/// is seen.
	/// </summary>
	private Func<LogLevel, string, object, object> Logger;
	private Action<int> UpdateProgress;
	private Action<IEnumerable<Variable>, ActionGroup.DialogWaitState> UserVariableDialog;

	private string project;
	private object logEntry;
	private InstallerHost host;
	private Install install;
	/// <summary>
	/// Holds the message of a failed repair-mode load; Uninstall reports it when GetInstall is
	/// null.
	/// </summary>
	private string repairError;

	private string projectDisplayName;
	public string GetProjectDisplayName()
	{
		return this.projectDisplayName;
	}
	private void SetProjectDisplayName(string displayName)
	{
		this.projectDisplayName = displayName;
	}

	private string version;
	private void SetVersion(string version)
	{
		this.version = version;
	}

	/// <summary>
	/// In repair mode the saved Install.data from the data directory is loaded so the project,
	/// display name and version are known before the UI shows them; if loading fails, the
	/// controller is left with no install and Uninstall logs the error.
	/// </summary>
	public InstallController(InstallerHost host)
	{
		this.SetHost(host);

		if (this.GetHost().Repair())
		{
			try
			{
				// Install saves this file under the data directory after a successful run, so a
				// repair run looks for the same file name there.
				this.SetInstall(InstallSerializer.Load<Install>(Path.Combine(host.DataDir(), "Install.data")));
			}
			catch (Exception exception)
			{
				this.repairError = exception.Message;
				return;
			}

			// Ok, we identified the project, let the UI know
			host.SetProject(this.GetInstall().Project);
			this.SetProjectDisplayName(this.GetInstall().ProjectDisplayName);
			this.SetVersion(this.GetInstall().Version);
		}
	}

	public InstallerHost GetHost()
	{
		return this.host;
	}
	private void SetHost(InstallerHost host)
	{
		this.host = host;
	}

	public Install GetInstall()
	{
		return this.install;
	}
	private void SetInstall(Install install)
	{
		this.install = install;
	}

	public void AddLogHandler(Func<LogLevel, string, object, object> logger)
	{
		// Lock-free update. A combined delegate is built from the value just read and published
		// only if the field still holds that value; otherwise the loop retries with the newer
		// value. Concurrent add and remove calls therefore never lose a handler. The same loop
		// backs the other five Add and Remove methods.
		Func<LogLevel, string, object, object> current = this.Logger;
		Func<LogLevel, string, object, object> original;
		do
		{
			original = current;
			var combined = (Func<LogLevel, string, object, object>)Delegate.Combine(original, logger);
			current = Interlocked.CompareExchange(ref this.Logger, combined, original);
		} while ((object)current != (object)original);
	}

	public void RemoveLogHandler(Func<LogLevel, string, object, object> logger)
	{
		Func<LogLevel, string, object, object> current = this.Logger;
		Func<LogLevel, string, object, object> original;
		do
		{
			original = current;
			var remaining = (Func<LogLevel, string, object, object>)Delegate.Remove(original, logger);
			current = Interlocked.CompareExchange(ref this.Logger, remaining, original);
		} while ((object)current != (object)original);
	}

	public void AddProgressHandler(Action<int> handler)
	{
		Action<int> current = this.UpdateProgress;
		Action<int> original;
		do
		{
			original = current;
			var combined = (Action<int>)Delegate.Combine(original, handler);
			current = Interlocked.CompareExchange(ref this.UpdateProgress, combined, original);
		} while ((object)current != (object)original);
	}

	public void RemoveProgressHandler(Action<int> handler)
	{
		Action<int> current = this.UpdateProgress;
		Action<int> original;
		do
		{
			original = current;
			var remaining = (Action<int>)Delegate.Remove(original, handler);
			current = Interlocked.CompareExchange(ref this.UpdateProgress, remaining, original);
		} while ((object)current != (object)original);
	}

	public void AddVariableDialogHandler(Action<IEnumerable<Variable>, ActionGroup.DialogWaitState> handler)
	{
		Action<IEnumerable<Variable>, ActionGroup.DialogWaitState> current = this.UserVariableDialog;
		Action<IEnumerable<Variable>, ActionGroup.DialogWaitState> original;
		do
		{
			original = current;
			var combined = (Action<IEnumerable<Variable>, ActionGroup.DialogWaitState>)Delegate.Combine(original, handler);
			current = Interlocked.CompareExchange(ref this.UserVariableDialog, combined, original);
		} while ((object)current != (object)original);
	}

	public void RemoveVariableDialogHandler(Action<IEnumerable<Variable>, ActionGroup.DialogWaitState> handler)
	{
		Action<IEnumerable<Variable>, ActionGroup.DialogWaitState> current = this.UserVariableDialog;
		Action<IEnumerable<Variable>, ActionGroup.DialogWaitState> original;
		do
		{
			original = current;
			var remaining = (Action<IEnumerable<Variable>, ActionGroup.DialogWaitState>)Delegate.Remove(original, handler);
			current = Interlocked.CompareExchange(ref this.UserVariableDialog, remaining, original);
		} while ((object)current != (object)original);
	}

	private object Log(LogLevel type, string message, object data)
	{
		// Returns null when no handler is registered, so the stored log tokens stay null and later
		// Done messages carry null data.
		return (this.Logger == null) ? null : this.Logger(type, message, data);
	}

	private void UpdateUserVariables(IEnumerable<Variable> userVariables, ActionGroup.DialogWaitState waitState)
	{
		if (this.UserVariableDialog != null) this.UserVariableDialog(userVariables, waitState);
	}

	private void CheckForUpdates(out string project, out string displayName, out string version)
	{
		// Offline, the project and version come from the loaded Install's OfflineInstallFiles, and
		// the project name doubles as the display name.
		if (this.GetHost().OfflineInstall())
		{
			project = this.GetInstall().OfflineInstallFiles.MainProject;
			displayName = this.GetInstall().OfflineInstallFiles.MainProject;
			version = this.GetInstall().OfflineInstallFiles.MainProjectVersion;
			return;
		}

		using (WebClient webClient = new WebClient())
		{
			project = null;
			displayName = null;
			version = null;

			webClient.QueryString["session"] = this.GetHost().Session();
			webClient.QueryString["command"] = "update";
			try
			{
				string response = webClient.DownloadString(ReleaseConstants.CheckForNewVersionUrl);

				// The reply is expected as "project:displayName:version"; for example,
				// "A.B:Tool:1.2" yields those three values. A reply with fewer fields throws on
				// indexing and is logged by the general catch, leaving the later outputs null. For
				// example, "A.B" sets only project.
				string[] values = response.Split(':');
				project = values[0];
				displayName = values[1];
				version = values[2];
			}
			catch (WebException webException)
			{
				this.Log(LogLevel.Error, Strings.CheckForNewVersionFailed + Environment.NewLine + Environment.NewLine + // NOLOC
					Strings.CheckForNewVersionFailedResolution + Environment.NewLine + // NOLOC
					Strings.CheckForNewVersionFailedResolution2 + Environment.NewLine + // NOLOC
					Strings.CheckForNewVersionFailedResolution3 + Environment.NewLine + // NOLOC
					Environment.NewLine +
					Strings.CheckForNewVersionFailedDetails + Environment.NewLine + // NOLOC
					webException.Message, null);
			}
			catch (Exception exception)
			{
				this.Log(LogLevel.Error, Strings.CheckForNewVersionError + exception.Message, null);
			}
		}
	}

	public string GetVersion()
	{
		return this.version;
	}

	private static string GetLocalAppFileLocation(string projectName)
	{
		// Dots in the project name become nested folders, so "A.B" gives ApplicationData\A\B.
		// CreateDirectory also creates any missing parent folders.
		string appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), projectName.Replace('.', '\\'));
		if (!Directory.Exists(appDataPath))
		{
			Directory.CreateDirectory(appDataPath);
		}
		return appDataPath;
	}

	public void Install()
	{
		// Keeps the handler's token so the Done message after a successful run is attached to this
		// entry.
		logEntry = this.Log(LogLevel.Info, Messages.CheckingLatest(), null);

		string checkForUpdateDisplayName;
		string checkForUpdateVersion;
		if (this.GetHost().OfflineInstall())
		{
			// Need to validate the file exists
			string installFile = "Install.data";
			// A relative path, so the file is looked up in the process's current directory.
			if (!System.IO.File.Exists(installFile))
			{
				throw new FileNotFoundException(Strings.RepairInstallFileNotFound);
			}

			this.SetInstall(InstallSerializer.Load<Install>(installFile));
			this.project = this.GetInstall().Project;

			this.SetProjectDisplayName(this.GetInstall().ProjectDisplayName);
			this.SetVersion(this.GetInstall().Version);

			this.GetHost().SetProject(this.project);
		}
		else
		{
			// Writes straight into this.project. If the check fails, project stays null, and the
			// null check below logs ProjectIsNotSpecified and stops.
			CheckForUpdates(out this.project, out checkForUpdateDisplayName, out checkForUpdateVersion);
			SetProjectDisplayName(checkForUpdateDisplayName);
			SetVersion(checkForUpdateVersion);

			SetInstall(new Install());
			this.GetInstall().Project = this.project;
			this.GetInstall().ProjectDisplayName = GetProjectDisplayName();
			this.GetInstall().Version = GetVersion();
		}

		this.GetInstall().Undoing = false;
		this.GetInstall().DownloadSessionIdentifier = this.GetHost().Session();
		// The wrapper re-reads UpdateProgress on every call, so progress handlers added or removed
		// after this point still take effect.
		this.GetInstall().UpdateProgress += delegate(int progress)
			{
				if (this.UpdateProgress != null) this.UpdateProgress(progress);
			};
		this.GetInstall().UserVariableDialog += this.UpdateUserVariables;
		this.GetInstall().Log += this.LogInstallMessage;
		this.GetInstall().InstallingOffline = this.GetHost().OfflineInstall();
		this.GetInstall().NetworkInstall = this.GetHost().NetworkInstall();

		// Each host script argument becomes an install variable, added before Execute runs.
		foreach (var arg in this.GetHost().ScriptArguments())
		{
			this.GetInstall().AddVariable(arg.Key, arg.Value);
		}

		this.GetInstall().ExecutablePath = System.Windows.Forms.Application.ExecutablePath;
		this.GetInstall().Root = this.GetInstall();

		// A project beginning with '#' is treated as error text and logged as is. This check runs
		// after the event wiring but before any folder is created or the install executes.
		if (this.project == null || this.project.StartsWith("#"))
		{
			this.Log(LogLevel.Error, this.project == null ? Strings.ProjectIsNotSpecified : this.project, null);
			return;
		}

		// The data directory must be set before Execute; the installer copy and Install.data are
		// written there below.
		this.GetHost().SetDataDir(GetLocalAppFileLocation(this.project));

		bool installSucceeded = false;
		try
		{
			// Trigger the install
			this.GetInstall().Execute();
			installSucceeded = true;
		}
		catch (ActionGroup.UserCancelledException)
		{
			// No further processing needed
		}
		catch (ServerResponseException serverResponseException)
		{
			this.Log(LogLevel.Error, serverResponseException.Message, null);
		}
		catch (Exception exception)
		{
			this.Log(LogLevel.Error, exception.Message, null);
		}

		// Cancellation and errors both end here, so nothing is copied, saved or registered for a
		// failed run.
		if (!installSucceeded) return;

		this.Log(LogLevel.Info, Strings.Done, logEntry);

		string installer = Path.Combine(this.GetHost().DataDir(), ReleaseConstants.UniqueInstallerName);
		// File.Copy without overwrite throws when the target exists, hence the delete first. The
		// source is the first command-line argument resolved against the current directory.
		if (File.Exists(installer)) File.Delete(installer);
		File.Copy(Path.Combine(Environment.CurrentDirectory, Environment.GetCommandLineArgs()[0]), installer);

		// Saving the install so we can undo later.
		InstallSerializer.Save(this.GetInstall(), Path.Combine(this.GetHost().DataDir(), "Install.data"));

		// This token is paired with the Done message logged once the registry entry is written.
		logEntry = this.Log(LogLevel.Info, Messages.DetectingPreviousUninstallSettings(), null);

		// The project name becomes the registry subkey, and the copied installer becomes the
		// uninstall command.
		AddApplicationToUninstaller(this.project, this.GetProjectDisplayName(), this.GetVersion(), installer);

		this.Log(LogLevel.Info, Strings.Done, logEntry);
	}

	/// <summary>
	/// Expects GetInstall to already hold the loaded Install.data, as the repair-mode constructor
	/// sets it; the registry entry is removed only when Undo does not throw. When the constructor
	/// could not load it, only its error is logged.
	/// </summary>
	public void Uninstall()
	{
		if (this.GetInstall() == null)
		{
			this.Log(LogLevel.Error, Strings.RepairProcessFailed + this.repairError, null);
			return;
		}

		// Setup the main install parameters
		this.GetInstall().Undoing = true;
		// Only the log and variable-dialog handlers are attached here; progress is not forwarded
		// during undo.
		this.GetInstall().Log += this.LogUninstallMessage;
		this.GetInstall().UserVariableDialog += this.UpdateUserVariables;
		this.GetInstall().ExecutablePath = System.Windows.Forms.Application.ExecutablePath;
		this.GetInstall().Root = this.GetInstall();

		object itemId = Log(LogLevel.Info, string.Format(Messages.RemovingApplication(), GetInstall().ProjectDisplayName), null);
		try
		{
			// Trigger the Undo
			this.GetInstall().Undo();
		}
		catch (Exception exception)
		{
			// Returning here leaves the Add/Remove Programs entry in place after a failed undo.
			this.Log(LogLevel.Error, exception.Message, null);
			return;
		}

		// We undid, but are at the end remove registry
		this.Log(LogLevel.Info, Strings.Done, itemId);
		itemId = Log(LogLevel.Info, Messages.RestoringAddRemovePrograms(), null);

		// Uses the saved Project, which is the same key that AddApplicationToUninstaller created.
		RemoveApplicationFromUninstaller(this.GetInstall().Project);

		this.Log(LogLevel.Info, Strings.Done, itemId);
	}

	private void AddApplicationToUninstaller(string uninstallKey, string displayName, string version, string installer)
	{
		try
		{
			// CreateSubKey opens the key if it already exists, so a reinstall overwrites the
			// values under the same project key. Failures are only logged and do not fail the
			// install.
			using (RegistryKey addRemoveKey = Registry.CurrentUser.CreateSubKey(ReleaseConstants.UninstallRegKey + '\\' + uninstallKey))
			{
				addRemoveKey.SetValue("DisplayName", displayName);
				addRemoveKey.SetValue("DisplayVersion", version);
				addRemoveKey.SetValue("Publisher", "Dorvara Team");
				addRemoveKey.SetValue("InstallLocation", Path.GetDirectoryName(installer));
				addRemoveKey.SetValue("InstallDate", DateTime.Now);
				addRemoveKey.SetValue("UninstallString", installer);
			}
		}
		catch (Exception exception)
		{
			this.Log(LogLevel.Error, string.Format(Messages.AddRemoveProgramsFailed(), exception.Message), null);
		}
	}

	private void RemoveApplicationFromUninstaller(string uninstallKey)
	{
		try
		{
			using (RegistryKey addRemoveKey = Registry.CurrentUser.OpenSubKey(ReleaseConstants.UninstallRegKey, true))
			{
				// If the parent key or the project subkey is missing, the resulting exception is
				// caught and logged like any other failure.
				addRemoveKey.DeleteSubKeyTree(uninstallKey);
			}
		}
		catch (Exception exception)
		{
			this.Log(LogLevel.Error, string.Format(Messages.AddRemoveProgramsFailed(), exception.Message), null);
		}
	}

	/// <summary>
	/// Install and uninstall messages both go out at Info level, with the data argument passed
	/// through unchanged.
	/// </summary>
	private object LogInstallMessage(string message, object data)
	{
		return Log(LogLevel.Info, message, data);
	}

	private object LogUninstallMessage(string message, object data)
	{
		return Log(LogLevel.Info, message, data);
	}
}
