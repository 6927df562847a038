/*
 * Holds one field's settings: a name and a separate column name, a reflected FieldInfo, a Regex, a
 * format string, a length, read and write AccessLevel values, a FieldKind, and the required,
 * ignored and read-only flags. Each value sits behind a get/set pair that stores or returns it
 * with no checking, so a reader sees exactly what the last setter call left. Until they are set,
 * references are null, numbers are zero, flags are false and the enums hold their default value.
 */
namespace Dorvara.Utilities.Database {
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Resources;
    using Dorvara.Utilities;

    internal sealed class Field {
        private string name;
        /// <summary>
        /// Kept apart from name, so setting either one leaves the other unchanged.
        /// </summary>
        private string columnName;
        private FieldInfo fieldInfo;
        private bool required;
        /// <summary>
        /// Null until SetPattern is called; the getter hands back the same Regex object that was
        /// stored.
        /// </summary>
        private Regex pattern;
        private string format;
        private AccessLevel readAccess;
        private AccessLevel writeAccess;
        private FieldKind kind;
        /// <summary>
        /// No range is enforced, so zero or a negative number is stored as given.
        /// </summary>
        private int length;
        private bool ignored;
        private bool readOnly;

        public string GetName() {
            return this.name;
        }

        public void SetName(string value) {
            this.name = value;
        }

        public string GetColumnName() {
            return this.columnName;
        }

        public void SetColumnName(string value) {
            this.columnName = value;
        }

        public FieldInfo GetFieldInfo() {
            return this.fieldInfo;
        }

        public void SetFieldInfo(FieldInfo value) {
            this.fieldInfo = value;
        }

        public bool IsRequired() {
            return this.required;
        }

        public void SetRequired(bool value) {
            this.required = value;
        }

        public Regex GetPattern() {
            return this.pattern;
        }

        public void SetPattern(Regex value) {
            this.pattern = value;
        }

        public string GetFormat() {
            return this.format;
        }

        public void SetFormat(string value) {
            this.format = value;
        }

        public AccessLevel GetReadAccess() {
            return this.readAccess;
        }

        public void SetReadAccess(AccessLevel value) {
            this.readAccess = value;
        }

        public AccessLevel GetWriteAccess() {
            return this.writeAccess;
        }

        public void SetWriteAccess(AccessLevel value) {
            this.writeAccess = value;
        }

        public FieldKind GetKind() {
            return this.kind;
        }

        public void SetKind(FieldKind value) {
            this.kind = value;
        }

        public int GetLength() {
            return this.length;
        }

        public void SetLength(int value) {
            this.length = value;
        }

        public bool IsIgnored() {
            return this.ignored;
        }

        public void SetIgnored(bool value) {
            this.ignored = value;
        }

        public bool IsReadOnly() {
            return this.readOnly;
        }

        public void SetReadOnly(bool value) {
            this.readOnly = value;
        }
    }
}
