/*
 * Starts a named Windows service and, on undo, stops it again. Both steps wait up to 10 seconds
 * for the target status, and both do nothing while offline installer files are being collected.
 * Errors from Execute propagate, whereas Undo logs any exception through Root.DoLog instead of
 * throwing.
 */
using System;
using System.Xml.Serialization;
using System.Management;
using System.ServiceProcess;

namespace Dorvara.Web.Installer.Script.Actions {
	// Starts a service
	public sealed class StartService : Action {
		string m_Name;

		// The name of the service
		[XmlAttribute]
		public string Name {
			get { return m_Name; }
			set { m_Name = value; }
		}

		// Exceutes the action
		public override void Execute() {
			if (Root.CollectingOfflineInstallerFiles)
				return;

			using (var controller = new ServiceController(Name)) {
				controller.Start();
				controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(10000));
			}
		}

		// Undoes the action
		public override void Undo() {
			if (Root.CollectingOfflineInstallerFiles)
				return;

			try {
				using (var controller = new ServiceController(Name)) {
					// A service whose CanStop is false is left untouched and only logged. A
					// service that can stop but is neither running nor paused is also left as it
					// is.
					if (controller.CanStop) {
						if (controller.Status == ServiceControllerStatus.Running || controller.Status == ServiceControllerStatus.Paused) {
							controller.Stop();
							controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(10000));
						}
					} else
						Root.DoLog("Service is running and cannot be stopped, stopping of service needs to be done manually.", null);
				}
			} catch (Exception ex) {
				Root.DoLog(ex.Message, null);
			}
		}

		[XmlIgnore]
		internal override string ExecuteMessage {
			get { return "Starting service " + Name + "'."; }
		}
		[XmlIgnore]
		internal override string UndoMessage {
			get { return "Stopping service " + Name + "'."; }
		}
	}
}
