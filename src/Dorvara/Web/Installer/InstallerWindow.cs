using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using ActionGroup = Dorvara.Web.Installer.Script.Actions.ActionGroup;
using Variable = Dorvara.Web.Installer.Script.Actions.Variable;

namespace Dorvara.Web.Installer {
	// The program's window: the log lines and a progress bar; it runs the job off its own thread
	// and shows the variable dialog when the script asks for it.
	sealed class InstallerWindow : Form {
		readonly InstallController controller;
		readonly ListBox log = new ListBox { Dock = DockStyle.Fill, HorizontalScrollbar = true };
		readonly ProgressBar progress = new ProgressBar { Dock = DockStyle.Bottom };

		public InstallerWindow(InstallController controller) {
			this.controller = controller;
			Text = "Dorvara installer";
			Width = 640;
			Height = 400;
			Controls.Add(log);
			Controls.Add(progress);
			controller.AddLogHandler((level, message, entry) => Invoke(new Func<object>(() => AddLine(level, message, entry))));
			controller.AddProgressHandler(percent => BeginInvoke(new System.Action(() => progress.Value = Math.Max(0, Math.Min(100, percent)))));
			controller.AddVariableDialogHandler((variables, waitState) => BeginInvoke(new System.Action(() => ShowVariableDialog(variables, waitState))));
		}

		protected override void OnShown(EventArgs e) {
			base.OnShown(e);
			bool repair = controller.GetHost().Repair();
			if (repair)
				AddLine(InstallController.LogLevel.Info, controller.GetProjectDisplayName() + " " + controller.GetVersion(), null);
			new Thread(() => {
				try {
					if (repair)
						controller.Uninstall();
					else
						controller.Install();
				} catch (Exception exception) {
					Invoke(new Func<object>(() => AddLine(InstallController.LogLevel.Error, exception.Message, null)));
				}
			}) { IsBackground = true }.Start();
		}

		// Returns the line's index as the entry id that later calls pass back to extend that line.
		object AddLine(InstallController.LogLevel level, string message, object entry) {
			Text = controller.GetHost().Project() ?? Text;
			message = (level == InstallController.LogLevel.Error ? "Error: " : "") + message.Replace(Environment.NewLine, " ");
			if (entry is int) {
				log.Items[(int)entry] += " " + message;
				return entry;
			}
			int index = log.Items.Add(message);
			log.TopIndex = index;
			return index;
		}

		void ShowVariableDialog(IEnumerable<Variable> variables, ActionGroup.DialogWaitState waitState) {
			try {
				using (Form dialog = new Form { Text = Text, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, FormBorderStyle = FormBorderStyle.FixedDialog }) {
					TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 3, AutoSize = true, Dock = DockStyle.Fill };
					List<System.Action> apply = new List<System.Action>();
					foreach (Variable variable in variables) {
						Label label = new Label { Text = variable.UserLabel, AutoSize = true, Anchor = AnchorStyles.Left };
						if (variable.UserControl == Variable.UserControlType.Label) {
							table.Controls.Add(label);
							table.SetColumnSpan(label, 3);
						} else if (variable.UserControl == Variable.UserControlType.Checkbox) {
							CheckBox check = new CheckBox { Text = variable.UserLabel, AutoSize = true, Checked = variable.GetExpandedValue() == Installer.s_ConditionTrue };
							table.Controls.Add(check);
							table.SetColumnSpan(check, 3);
							apply.Add(() => variable.Value = check.Checked ? Installer.s_ConditionTrue : Installer.s_ConditionFalse);
						} else {
							TextBox box = new TextBox { Text = variable.GetExpandedValue(), Width = 300 };
							table.Controls.Add(label);
							table.Controls.Add(box);
							if (variable.UserControl == Variable.UserControlType.Textbox)
								table.SetColumnSpan(box, 2);
							else {
								Button browse = new Button { Text = "...", Width = 30 };
								browse.Click += delegate { box.Text = Browse(variable.UserControl == Variable.UserControlType.BrowseFile, box.Text); };
								table.Controls.Add(browse);
							}
							apply.Add(() => variable.Value = box.Text);
						}
					}
					Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
					Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
					FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft };
					buttons.Controls.AddRange(new Control[] { cancel, ok });
					dialog.Controls.Add(table);
					dialog.Controls.Add(buttons);
					dialog.AcceptButton = ok;
					dialog.CancelButton = cancel;
					if (dialog.ShowDialog(this) == DialogResult.OK)
						apply.ForEach(set => set());
					else
						waitState.Cancelled = true;
				}
			} finally {
				waitState.WaitHandle.Set();
			}
		}

		static string Browse(bool file, string path) {
			if (file) {
				using (OpenFileDialog dialog = new OpenFileDialog { FileName = path })
					return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : path;
			}
			using (FolderBrowserDialog dialog = new FolderBrowserDialog { SelectedPath = path })
				return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : path;
		}
	}
}
