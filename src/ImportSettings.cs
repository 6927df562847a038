/*
 * Collects the options for an import: source, label, offset, limit, count, culture, a strict flag
 * and a name-to-name mapping table parsed from text. Everything is set in the constructor, and
 * afterwards only the strict flag has a public setter. The mapping dictionary itself is handed out
 * by GetMappings, so callers can change it.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

internal sealed class ImportSettings {
    private CultureInfo culture;
    private string source;
    private string label;
    private bool strict;
    private int offset;
    private int limit;
    private int count;
    private Dictionary<string, string> mappings;

    public ImportSettings(string source, string label, int offset, int limit, int count, string mappingList, CultureInfo culture) {
        this.SetStrict(false);
        this.SetSource(source);
        this.SetLabel(label != null ? label : string.Empty);
        this.SetOffset(offset);
        this.SetLimit(limit);
        this.SetCount(count);
        // A null culture is replaced by one built from a name in the string table, so GetCulture
        // never returns null.
        this.SetCulture(culture == null ? new CultureInfo(StringTable.GetString(-426038795)) : culture);
        this.SetMappings(new Dictionary<string, string>());
        if (mappingList != null && mappingList != string.Empty) {
            // The list is split on commas, then each item on colons: "a:b,c:d" maps a to b and c
            // to d, while "a:b:c" keeps only the mapping from a to b.
            string[] pairs = mappingList.Split(new char[] {
                ','
            });
            string[] parts;
            for (int i = 0; i < pairs.Length; ++i) {
                parts = pairs[i].Split(new char[] {
                    ':'
                });
                if (parts.Length > 1) {
                    // Add throws on a repeated key, so "a:b,a:c" fails.
                    this.GetMappings().Add(parts[0], parts[1]);
                    continue;
                }

                // An item with no colon stops the constructor with an ApplicationException; this
                // includes the empty item left by a trailing comma.
                throw new ApplicationException(pairs[i] + StringTable.GetString(-426041232) + mappingList + StringTable.GetString(-426038591));
            }
        }
    }

    public CultureInfo GetCulture() {
        return this.culture;
    }

    private void SetCulture(CultureInfo value) {
        this.culture = value;
    }

    public string GetSource() {
        return this.source;
    }

    private void SetSource(string value) {
        this.source = value;
    }

    public string GetLabel() {
        return this.label;
    }

    private void SetLabel(string value) {
        this.label = value;
    }

    public bool IsStrict() {
        return this.strict;
    }

    public void SetStrict(bool value) {
        this.strict = value;
    }

    public int GetOffset() {
        return this.offset;
    }

    private void SetOffset(int value) {
        this.offset = value;
    }

    public int GetLimit() {
        return this.limit;
    }

    private void SetLimit(int value) {
        this.limit = value;
    }

    public int GetCount() {
        return this.count;
    }

    private void SetCount(int value) {
        this.count = value;
    }

    public Dictionary<string, string> GetMappings() {
        return this.mappings;
    }

    private void SetMappings(Dictionary<string, string> value) {
        this.mappings = value;
    }
}
