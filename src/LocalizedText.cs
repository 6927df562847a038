using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Web;

/// <summary>
/// Holds a text in several cultures.
/// </summary>
internal sealed class LocalizedText {

    #region fields

    private Dictionary<CultureInfo, String> textMap;

    #endregion

    #region public methods

    /// <summary>
    /// Gets the text for the culture.
    /// </summary>
    /// <param name="culture">The culture.</param>
    /// <returns>The text, or null.</returns>
    public String GetText(CultureInfo culture) {

        // No map exists until the first SetText. Null is returned then, for an unknown culture,
        // and for a stored null.
        if(this.GetTextMap() != null) {

            String text;

            if(!this.GetTextMap().TryGetValue(culture, out text) || (text == null)) {

                return null;
            }

            return text;
        }

        return null;
    }

    /// <summary>
    /// Sets the text for the culture.
    /// </summary>
    /// <param name="culture">The culture.</param>
    /// <param name="text">The text.</param>
    public void SetText(CultureInfo culture, String text) {

        if(this.GetTextMap() == null) {

            this.SetTextMap(new Dictionary<CultureInfo, String>());
        }

        // An existing entry is overwritten. Cultures are matched by CultureInfo equality, and a
        // null text may be stored.
        if(this.GetTextMap().ContainsKey(culture)) {

            this.GetTextMap()[culture] = text;

            return;
        }

        this.GetTextMap().Add(culture, text);
    }

    /// <summary>
    /// Renders all texts as markup.
    /// </summary>
    /// <returns>The markup.</returns>
    public String ToMarkup() {

        var builder = new StringBuilder();

        if(this.GetTextMap() != null) {

            // Elements follow dictionary order and are named by the two-letter language code. Two
            // cultures that share a language, such as en-US and en-GB, therefore give elements
            // with the same name.
            foreach(CultureInfo culture in this.GetTextMap().Keys) {

                String encoded = HttpUtility.HtmlEncode(this.GetTextMap()[culture]);

                builder.Append('<').Append(culture.TwoLetterISOLanguageName).Append(StringTable.GetString(-426039239)).Append(culture.TwoLetterISOLanguageName).Append(StringTable.GetString(-426039257))
                    .Append((encoded == null) || (encoded.Length <= 0) ? StringTable.GetString(-426039268) : encoded)
                    .Append(StringTable.GetString(-426037935)).Append(culture.TwoLetterISOLanguageName).Append('>');
            }
        }
        else {

            // Without any texts the result is a single space, not an empty string.
            builder.Append(' ');
        }

        return builder.ToString();
    }

    /// <summary>
    /// Gets the text map.
    /// </summary>
    /// <returns>The texts by culture.</returns>
    public Dictionary<CultureInfo, String> GetTextMap() => this.textMap;

    #endregion

    #region private methods

    private void SetTextMap(Dictionary<CultureInfo, String> value) {

        this.textMap = value;
    }

    #endregion
}
