using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dorvara.Web.Installer.Script.Actions {
	// Removes part of a text file
	public sealed class RemoveText : TextAction {
		/// <summary>
		/// Built lazily from Pattern and cached; changing Pattern after the first use has no
		/// effect.
		/// </summary>
		Regex m_Regex;
		string m_Pattern;

		// The pattern of the text that should be removed from the file, regular expression
		[XmlAttribute]
		public string Pattern {
			get { return m_Pattern; }
			set { m_Pattern = value; }
		}

		// Gets the regex
		Regex GetRegex() {
			// We need to create a regex only once
			if (m_Regex == null && Pattern != null)
				m_Regex = new Regex(Pattern, RegexOptions.Compiled|RegexOptions.Singleline);

			return m_Regex;
		}

		// Re-implementation of Action's Execute to change text
		public override void Execute() {
			// Only the first match is removed; later occurrences stay in the text.
			if (GetRegex() != null) {
				Match match = GetRegex().Match(GetText());
				if (match.Success)
					SetText(GetText().Remove(match.Index, match.Length));
			}
		}

		// Re-implementation of Action's Undo (do not remove)
		public override void Undo() {
		}
	}
}
