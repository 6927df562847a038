using System;
using System.Xml.Serialization;

namespace Dorvara.Web.Installer.Script.Actions {
	// Base class for text modification actions
	public abstract class TextAction : Action {
		/// <summary>
		/// Holds the text being edited, passed in and read back by ModifyTextFile around each
		/// Execute and Undo.
		/// </summary>
		string m_Text;

		// Gets the text to modify
		public string GetText() {
			return m_Text;
		}

		// Sets the text to modify
		public void SetText(string text) {
			m_Text = text;
		}
	}
}
