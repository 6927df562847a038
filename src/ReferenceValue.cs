/*
 * Stores localized text per field, with one LocalizedText per key value holding text per culture,
 * and serializes the whole set as markup.
 */
using System.Collections.Generic;
using System.Text;

internal sealed class ReferenceValue {
    private IDictionary<string, LocalizedText> entries;
    public string GetValue( LocalizedFieldKey key) {
        if( GetEntries() != null) {
            LocalizedText entry;
            if( GetEntries().TryGetValue( key.GetValue(), out entry)) {
                return entry.GetText( key.GetCulture());
            }
        }

        return null;
    }

    /// <summary>
    /// The dictionary is created on the first call; an existing entry for the key is reused, so
    /// other cultures' texts are kept.
    /// </summary>
    public void SetValue( LocalizedFieldKey key, string value) {
        LocalizedText entry = null;

        if( GetEntries() == null) {
            this.SetEntries( new Dictionary<string, LocalizedText>());
        } else {
            GetEntries().TryGetValue( key.GetValue(), out entry);
        }

        if( entry == null) {
            entry = new LocalizedText();
            GetEntries().Add( key.GetValue(), entry);
        }

        entry.SetText( key.GetCulture(), value);
    }

    public string Serialize() {
        var builder = new StringBuilder();

        if( GetEntries() != null) {
            foreach (var key in GetEntries().Keys) {
                LocalizedText entry = GetEntries()[ key];

                // Each entry is written as <key>markup</key>, in the dictionary's enumeration
                // order.
                builder.Append( '<').Append( key).Append( '>').Append( entry.ToMarkup()).Append( "</").Append( key).Append( '>');
            }

        } else {
            // With no dictionary yet, the result is a single space, not an empty string.
            builder.Append( ' ');
        }

        return builder.ToString();
    }

    #region binding

    public IDictionary<string, LocalizedText> GetEntries() {
        return this.entries;
    }

    private void SetEntries( IDictionary<string, LocalizedText> value) {
        this.entries = value;
    }

    #endregion
}
