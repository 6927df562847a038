using System;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Dorvara.Web.Installer.Script.Actions
{
	/// <summary>
	/// Inserts Text after the first match of Pattern (at the end when there is no Pattern); Undo
	/// removes the inserted text again.
	/// </summary>
	public sealed class InsertText : TextAction
	{
		string m_Pattern;
		string m_Text;

		[XmlAttribute]
		public string Pattern
		{
			get { return m_Pattern; }
			set { m_Pattern = value; }
		}

		[XmlText]
		public string Text
		{
			get { return m_Text; }
			set { m_Text = value; }
		}

		public override void Execute()
		{
			if (Pattern == null)
			{
				SetText(GetText() + Text);
				return;
			}
			Match match = Regex.Match(GetText(), Pattern, RegexOptions.Singleline);
			if (match.Success)
				SetText(GetText().Insert(match.Index + match.Length, Text));
		}

		public override void Undo()
		{
			int index = GetText().IndexOf(Text, StringComparison.Ordinal);
			if (index != -1)
				SetText(GetText().Remove(index, Text.Length));
		}
	}
}
