/*
 * Static helpers for a data layer: reading settings from XML nodes, checking ranges and lists,
 * running ADO.NET queries, parsing localized field keys and sending mail. Two pieces of state are
 * shared process-wide: the connection string, which SetConnectionString must supply before
 * CreateConnection is used, and a cache of parsed XML message files. Every Query method goes
 * through ExecuteQueryRows, which fills a DataSet and hands back the first table's rows or null,
 * then flattens those rows into arrays. Those arrays are filled through FormatValue, ToString or
 * Convert.ToInt32. ParseLocalized turns strings into LocalizedFieldKey values, and GetLocalizedKey
 * turns those keys into the column names the localized queries read. The mail path runs
 * SendMailToDefault, then SendBccMail, then SendMailToRecipients.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using Dorvara.Utilities.Database;
using System.Data.SqlClient;
using System.Linq;
using System.Data;

[CLSCompliant(false)]
internal static class DataAccessHelpers
{
    /// <summary>
    /// Process-wide and unsynchronized: whatever SetConnectionString last stored is used by every
    /// later CreateConnection call.
    /// </summary>
    private static string connectionString;

    /// <summary>
    /// Matched only in IsValidEmail, alongside the two patterns below; as static readonly instances
    /// they are parsed once and reused on every call.
    /// </summary>
    private static readonly Regex email = new Regex(@"((""((((\x20|\x09)*(\x0d\x0a))?(\x20|\x09)+)?(([\x01-\x08\x0b\x0c\x0e-\x1f\x7f]|\x21|[\x23-\x5b]|[\x5d-\x7e]|[\x80-\xff]|(\\[\x01-\x09\x0b\x0c\x0d-\x7f])))*((\x20|\x09)*(\x0d\x0a))?(\x20|\x09)+)?(""))|((((\x20|\x09)*(\x0d\x0a))?(\x20|\x09)+)?((([\x21\x23-\x27\x2a\x2b\x2d\x2f-\x39\x3d\x3f\x41-\x5a\x5e-\x7e]+|(""((((\x20|\x09)*(\x0d\x0a))?(\x20|\x09)+)?(([\x01-\x08\x0b\x0c\x0e-\x1f\x7f]|\x21|[\x23-\x5b]|[\x5d-\x7e]|[\x80-\xff]|(\\[\x01-\x09\x0b\x0c\x0d-\x7f])))*((\x20|\x09)*(\x0d\x0a))?(\x20|\x09)+)?("")))*(\x2e([\x21\x23-\x27\x2a\x2b\x2d\x2f-\x39\x3d\x3f\x41-\x5a\x5e-\x7e]+|(""((((\x20|\x09)*(\x0d\x0a))?(\x20|\x09)+)?(([\x01-\x08\x0b\x0c\x0e-\x1f\x7f]|\x21|[\x23-\x5b]|[\x5d-\x7e]|[\x80-\xff]|(\\[\x01-\x09\x0b\x0c\x0d-\x7f])))*((\x20|\x09)*(\x0d\x0a))?(\x20|\x09)+)?(""))))*@(([\x21\x23-\x27\x2a\x2b\x2d\x2f-\x39\x3d\x3f\x41-\x5a\x5e-\x7e]+|(\x5b((((\x20|\x09)*(\x0d\x0a))?(\x20|\x09)+)?([\x01-\x08\x0b\x0c\x0e-\x1f\x7f\x21-\x5a\x5e-\x7e\x80-\xff]|(\\[\x01-\x09\x0b\x0c\x0d-\x7f])))*((\x20|\x09)*(\x0d\x0a))?(\x20|\x09)+)?(\x5d)))(((\x20|\x09)*(\x0d\x0a))?(\x20|\x09)+)?))))(?!.*[^.\x5C].*@.*\x40)");
    private static readonly Regex leadingBlankOrControl = new Regex(@"(^(\x20|\x09)|(([\x00-\x08\x0b\x0c\x0e-\x1f\x7f]|\x0d(?!\x0a))+\x0d\x0a))");
    private static readonly Regex trailingBlank = new Regex(@"((\x20|\x09)$)");
    /// <summary>
    /// Parsed XML files keyed by serviceName; only GetXmlValue reads or fills it, and it holds a
    /// lock on this dictionary while doing so.
    /// </summary>
    private static Dictionary<string, XmlDocument> Documents = new Dictionary<string, XmlDocument>();

    public static string GetConnectionString()
    {
        return connectionString;
    }

    public static void SetConnectionString(string connectionString)
    {
        DataAccessHelpers.connectionString = connectionString;
    }

    public static ConnectionContext CreateConnection()
    {
        // A new SqlConnection is built on each call from the stored string, so SetConnectionString
        // has to run first.
        return new ConnectionContext(new SqlConnection(DataAccessHelpers.GetConnectionString()));
    }

    public static XmlNode RemoveCommentNodes(this XmlNode node)
    {
        // The children are copied into a list first, because removing nodes while enumerating the
        // live child collection would break the enumeration.
        foreach (XmlNode child in node.Cast<XmlNode>().ToList())
        {
            if (child.Name == "#comment")
            {
                node.RemoveChild(child);
            }
        }

        // The same node is returned so the call can be chained.
        return node;
    }

    public static string GetAttributeOrChildText(this XmlNode node, string name)
    {
        XmlAttribute found = null;
        // Attributes take priority and are matched case-insensitively, so name "Size" finds
        // size="3" before any <SIZE> child; node.Attributes is null for non-element nodes, so the
        // node must be an element.
        foreach (XmlAttribute attribute in node.Attributes)
        {
            if (attribute.Name.ToLower() == name.ToLower())
            {
                found = attribute;
                break;
            }
        }

        if (found != null)
        {
            return found.Value;
        }

        // Only if no attribute matched are element children searched, skipping comments; the first
        // match's InnerText wins.
        foreach (XmlNode child in node.ChildNodes)
        {
            if (child.Name != "#comment" && child.Name.ToLower() == name.ToLower())
            {
                return child.InnerText;
            }
        }

        return string.Empty;
    }

    public static XmlNode FindChildElement(this XmlNode node, string name)
    {
        foreach (XmlNode child in node.ChildNodes)
        {
            if (child.Name != "#comment")
            {
                // Only the child name is lowered, so name must be passed in lower case: "item"
                // matches <Item>, but "Item" never matches anything.
                if (child.Name.ToLower() == name)
                {
                    return child;
                }
            }
        }

        return null;
    }

    public static bool GetBoolAttribute(this XmlNode node, string name, bool defaultValue)
    {
        string text = GetAttributeOrChildText(node, name);
        // With defaultValue true, anything except an exact "no" (including a missing value) gives
        // true; with false, only an exact "yes" gives true. The comparison is case-sensitive, so
        // "Yes" counts as neither.
        if (defaultValue)
        {
            return text != "no";
        }
        return text == "yes";
    }

    public static int GetIntAttribute(this XmlNode node, string name)
    {
        string text = GetAttributeOrChildText(node, name);
        // Returned unchanged when the attribute and child are both absent or empty; non-numeric
        // text makes Convert.ToInt32 throw a FormatException.
        int result = 16777215;
        if (text != string.Empty)
        {
            result = Convert.ToInt32(text);
        }

        return result;
    }

    public static bool IsValidDate(DateTime date)
    {
        // The lower year bound, 1753, matches the earliest year SQL Server's datetime type can
        // hold.
        return IsIntInRange(date.Year, 1753, 2999) && IsIntInRange(date.Day, 1, 31) &&
               IsIntInRange(date.Month, 1, 12);
    }

    /// <summary>
    /// Both bounds are inclusive, as in the int and decimal versions below; min greater than max
    /// always gives false.
    /// </summary>
    public static bool IsFloatInRange(float value, float min, float max)
    {
        if (value >= min)
        {
            return value <= max;
        }

        return false;
    }

    public static bool IsIntInRange(int value, int min, int max)
    {
        if (value >= min)
        {
            return value <= max;
        }

        return false;
    }

    public static bool IsDecimalInRange(decimal value, decimal min, decimal max)
    {
        if (value >= min)
        {
            return value <= max;
        }

        return false;
    }

    public static bool ContainsString(string[] values, string value)
    {
        // A null or empty list counts as a match, so callers can pass no list to mean no
        // restriction.
        if (values != null)
        {
            if (values.Length != 0)
            {
                return ArrayContainsString(values, value);
            }
            return true;
        }
        return true;
    }

    public static bool ArrayContainsString(string[] values, string value)
    {
        // Unlike ContainsString, a null array here means no match; the comparison is exact and
        // case-sensitive.
        if (values == null)
        {
            return false;
        }
        foreach (string item in values)
        {
            if (item == value)
            {
                return true;
            }
        }

        return false;
    }

    public static bool ContainsLocalizedValue(LocalizedFieldKey[] values, string key)
    {
        // Same rule as ContainsString: a null or empty key list accepts any key, otherwise the key
        // must equal one element's GetKey().
        if (values != null)
        {
            if (values.Length != 0)
            {
                return ArrayContainsLocalized(values, key);
            }

            return true;
        }

        return true;
    }

    public static bool ArrayContainsLocalized(LocalizedFieldKey[] values, string key)
    {
        if (values == null)
        {
            return false;
        }

        foreach (LocalizedFieldKey item in values)
        {
            if (item.GetKey() == key)
            {
                return true;
            }
        }

        return false;
    }

    public static string JoinValues<T>(ICollection values)
    {
        string text = string.Empty;
        // The non-generic collection is cast element by element to T, so an element of another
        // type throws InvalidCastException. Nulls are skipped: {1, null, 3} builds "1,3," and
        // returns "1,3".
        foreach (T item in values)
        {
            if (item == null)
            {
                continue;
            }

            text = text + item + ",";
        }

        // An empty result, or one holding only a comma (a single empty-string item), gives null
        // rather than an empty string.
        if (text.Length <= 1)
        {
            return null;
        }

        return text.Remove(text.Length - 1);
    }

    internal static DescriptorField FindDescriptorField(ICollection<PersistentInformationDescriptor> descriptors, LocalizedFieldKey field)
    {
        // Descriptors are tried in collection order, and the first non-null binding for the
        // field's key wins; null means no descriptor has one.
        foreach (PersistentInformationDescriptor item in descriptors)
        {
            DescriptorField result = item.GetBindings()[field.GetKey()];
            if (result != null)
            {
                return result;
            }
        }

        return null;
    }

    public static int[] ToIntArray<T>(T[] values)
    {
        int[] array = new int[values.Length];
        for (int i = 0; i < values.Length; i++)
        {
            // Convert.ToInt32 rounds half to even, so {2.5, 3.5} becomes {2, 4}; a null element
            // becomes 0.
            array[i] = Convert.ToInt32(values[i]);
        }

        return array;
    }

    internal static string BuildLocalizedKeyWithSuffix(LocalizedFieldKey field, int count)
    {
        // Unlike GetLocalizedKey, the culture is read here without a null check, so it must be
        // set.
        string prefix = ((field.GetValue() != null) ? (".[" + field.GetValue()) : string.Empty);
        string language = field.GetCulture().TwoLetterISOLanguageName;
        // With key "Title", a null value, culture "en" and count 0, this builds
        // "Title.[text.[en].[en,[text]0,[Title\en".
        return string.Concat(new string[]
        {
            field.GetKey(), ".[text", prefix,
            ".[", language, "]", prefix,
            ".[", language, ",[text", prefix,
            "]", count.ToString(), ",[", GetLocalizedKey(field)
        });
    }

    internal static string GetLocalizedKey(LocalizedFieldKey field)
    {
        string text = field.GetKey();
        // The "##" key is returned bare, with no value or culture appended.
        if (field.GetKey() == "##")
        {
            return field.GetKey();
        }

        // Parts are joined with backslashes, e.g. key "Title", value "main", culture French gives
        // "Title\main\fr"; the localized queries use this string as the column name.
        if (field.GetValue() != null)
        {
            text = text + "\\" + field.GetValue();
        }

        if (field.GetCulture() != null)
        {
            text = text + "\\" + field.GetCulture().TwoLetterISOLanguageName;
        }

        return text;
    }

    public static string[] PrependEmptyOption(string[] s)
    {
        // A new array is built, so the caller's array is left unchanged; null input gives just {
        // "##" }.
        if (s != null)
        {
            List<string> list = new List<string>(s);
            list.Insert(0, "##");
            return list.ToArray();
        }

        return new string[] { "##" };
    }

    public static string[] QueryColumnValues(SqlCommand command, bool transactional, int fieldCount)
    {
        string[] result = new string[0];
        int index = 0;
        DataRowCollection dataRowCollection = ExecuteQueryRows(command, transactional);
        if (dataRowCollection != null)
        {
            // Results are flattened row by row, so element (row * fieldCount + column) holds that
            // cell: with 2 rows and fieldCount 3, index 4 is row 1, column 1. A fieldCount larger
            // than the column count throws IndexOutOfRangeException.
            result = new string[dataRowCollection.Count * fieldCount];
            index = 0;
            for (int i = 0; i < dataRowCollection.Count; i++)
            {
                DataRow dataRow = dataRowCollection[i];
                for (int j = 0; j < fieldCount; j++)
                {
                    // A database null arrives as DBNull, whose type falls through FormatValue to a
                    // null entry.
                    result[index] = FormatValue(dataRow[j], dataRow[j].GetType());
                    index++;
                }
            }
        }

        return result;
    }

    public static string[] QueryLocalizedValues(SqlCommand command, bool xactional, LocalizedFieldKey[] fields)
    {
        string[] result = new string[0];
        int index = 0;
        DataRowCollection dataRowCollection = ExecuteQueryRows(command, xactional);
        if (dataRowCollection != null)
        {
            // One slot per row per field, in the fields' order; each field's GetLocalizedKey must
            // name a column of the result, or the row indexer throws.
            result = new string[dataRowCollection.Count * fields.Length];
            index = 0;
            for (int i = 0; i < dataRowCollection.Count; i++)
            {
                DataRow dataRow = dataRowCollection[i];
                foreach (LocalizedFieldKey field in fields)
                {
                    object value = dataRow[GetLocalizedKey(field)];
                    result[index] = FormatValue(value, value.GetType());
                    index++;
                }
            }
        }

        return result;
    }

    internal static string[] QueryLocalizedWithTotal(SqlCommand command, bool xactional, LocalizedFieldKey[] fields, ref int recordCount)
    {
        recordCount = 0;
        string[] result = new string[0];
        int index = 0;
        DataRowCollection dataRowCollection = ExecuteQueryRows(command, xactional);
        if (dataRowCollection != null)
        {
            result = new string[dataRowCollection.Count * fields.Length];
            index = 0;
            for (int i = 0; i < dataRowCollection.Count; i++)
            {
                DataRow dataRow = dataRowCollection[i];
                // The total is read from the "##RECORDCOUNT" column of the first row and cast
                // straight to int, so the query must return that column. It is read again on later
                // rows only while it is still 0.
                if (recordCount == 0)
                {
                    object total = dataRow["##RECORDCOUNT"];
                    if (total != null)
                    {
                        recordCount = (int)total;
                    }
                }

                foreach (LocalizedFieldKey field in fields)
                {
                    object value = dataRow[GetLocalizedKey(field)];
                    result[index] = FormatValue(value, value.GetType());
                    index++;
                }
            }
        }

        return result;
    }

    internal static string FormatValue(object value, Type type)
    {
        // The type checks run in order: persisted objects become their id, or "##NULL" when the
        // value is null.
        if (type.IsSubclassOf(typeof(PersistentInformation)))
        {
            PersistentInformation information = (PersistentInformation)value;
            if (information == null)
            {
                return "##NULL";
            }

            return information.GetId().ToString();
        }

        if (type == typeof(DateTime))
        {
            // Dates use a fixed 24-hour layout, e.g. "2001-02-03 14:05:09", whatever the current
            // culture.
            return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
        }

        if (type == typeof(decimal))
        {
            if (value == null)
            {
                return string.Empty;
            }

            // Always two decimals: 3.456m gives "3.46", and 7m gives "7.00".
            return ((decimal)value).ToString("0.00");
        }

        // This check covers only the types not handled above, so nulls and DBNull become a null
        // entry.
        if (value == null || value == DBNull.Value)
        {
            return null;
        }

        return value.ToString();
    }

    public static DataRowCollection ExecuteQueryRows(SqlCommand command, bool xactional)
    {
        SqlTransaction sqlTransaction = null;
        // In transactional mode this method opens and closes the connection itself around a
        // ReadUncommitted transaction. Otherwise the caller's connection state is used, and Fill
        // opens and closes a closed connection by itself.
        if (xactional)
        {
            command.Connection.Open();
            sqlTransaction = command.Connection.BeginTransaction(IsolationLevel.ReadUncommitted);
            command.Transaction = sqlTransaction;
        }

        SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(command);
        DataSet dataSet = new DataSet();
        try
        {
            sqlDataAdapter.Fill(dataSet);
        }
        catch (Exception ex)
        {
            // The connection is closed before rethrowing, and the new message carries the failing
            // SQL text so the query can be identified.
            command.Connection.Close();
            throw new ApplicationException(ex.Message + " in " + command.CommandText + " ..END");
        }

        if (xactional)
        {
            sqlTransaction.Commit();
            command.Connection.Close();
        }

        // Only the first result table is used, and an empty result is reported as null; every
        // caller turns that null into an empty array.
        if (dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
        {
            return dataSet.Tables[0].Rows;
        }

        return null;
    }

    public static string[] QueryStringRows(SqlCommand command, bool xactional)
    {
        string[] result = new string[0];
        DataRowCollection dataRowCollection = ExecuteQueryRows(command, xactional);
        if (dataRowCollection != null && dataRowCollection.Count > 0)
        {
            // The column count comes from the first row; DBNull cells become empty strings through
            // ToString.
            result = new string[dataRowCollection.Count * dataRowCollection[0].ItemArray.Length];
            int index = 0;
            for (int i = 0; i < dataRowCollection.Count; i++)
            {
                DataRow dataRow = dataRowCollection[i];
                for (int j = 0; j < dataRow.ItemArray.Length; j++)
                {
                    result[index++] = dataRow[j].ToString();
                }
            }
        }

        return result;
    }

    public static int[] QueryIntColumn(SqlCommand cmd, bool transactional, SqlParameter[] parameters)
    {
        // The parameters are added to cmd itself, and a SqlParameter cannot sit in two commands'
        // collections at once, so the same instances can't be passed again with another command.
        if (parameters != null)
        {
            foreach (SqlParameter sqlParameter in parameters)
            {
                cmd.Parameters.Add(sqlParameter);
            }
        }

        int[] result = new int[0];
        DataRowCollection dataRowCollection = ExecuteQueryRows(cmd, transactional);
        if (dataRowCollection != null)
        {
            result = new int[dataRowCollection.Count];
            for (int i = 0; i < dataRowCollection.Count; i++)
            {
                DataRow dataRow = dataRowCollection[i];
                // Only the first column is read, through its text form, so it must hold integer
                // text.
                result[i] = Convert.ToInt32(dataRow[0].ToString());
            }
        }

        return result;
    }

    public static bool CheckExistsInTransaction(SqlConnection conn, string sqlTableName, string sqlTableIdField, string objID)
    {
        // The connection is opened here and closed in the finally block; if the check throws, the
        // transaction is never committed.
        conn.Open();
        try
        {
            SqlTransaction transaction = conn.BeginTransaction(IsolationLevel.ReadUncommitted);

            bool result = CheckExistsWithin(conn,
                transaction,
                sqlTableName,
                sqlTableIdField,
                objID);

            transaction.Commit();
            return result;
        }
        finally
        {
            conn.Close();
        }
    }

    public static bool CheckExistsWithin(SqlConnection conn, SqlTransaction tran, string sqlTableName, string sqlTableIdField, string objID)
    {
        // A null or empty id is treated as existing, so callers get true without any query.
        if (objID == null || objID == string.Empty)
        {
            return true;
        }

        // The table and field names are joined into the SQL text, and only the id is sent as the
        // @IDTEST parameter; the command joins the caller's transaction.
        SqlCommand sqlCommand =
            new SqlCommand("SELECT " + sqlTableIdField + " FROM " +
                           sqlTableName + " WHERE " + sqlTableIdField + "=@IDTEST");
        sqlCommand.Parameters.Add(new SqlParameter("@IDTEST", objID));
        sqlCommand.Connection = conn;
        sqlCommand.Transaction = tran;
        SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlCommand);
        DataSet dataSet = new DataSet();
        sqlDataAdapter.Fill(dataSet);
        if (dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
        {
            return true;
        }

        return false;
    }

    public static T[] WrapInArray<T>(T itemObj)
    {
        return new T[] { itemObj };
    }

    public static T[] ConcatArrays<T>(T[] first, T[] second)
    {
        // When one side is null, the other array itself is returned, not a copy; both null gives
        // null.
        if (first == null)
        {
            return second;
        }

        if (second == null)
        {
            return first;
        }

        int index = 0;
        T[] result = new T[first.Length + second.Length];
        foreach (T item in first)
        {
            result[index++] = item;
        }

        foreach (T item in second)
        {
            result[index++] = item;
        }

        return result;
    }

    public static bool IsValidEmail(string message)
    {
        // Null gives false. Otherwise the text must match email and must match neither
        // leadingBlankOrControl nor trailingBlank.
        if (message != null && !DataAccessHelpers.leadingBlankOrControl.IsMatch(message) && DataAccessHelpers.email.IsMatch(message) &&
            !DataAccessHelpers.trailingBlank.IsMatch(message))
        {
            return true;
        }

        return false;
    }

    public static bool IsActive(PersistentInformation pinfo)
    {
        // Active means the object exists and IsNew() reports false.
        if (pinfo != null && !pinfo.IsNew())
        {
            return true;
        }

        return false;
    }

    public static string JoinWithSeparator(string nspace, string assm, string Culture, string Version, string Token)
    {
        // The parts are joined with ", ", so this output can't be read back by
        // ParseSemicolonFields, which splits on ';'.
        return nspace + ", " + assm + ", " + Culture + ", " + Version + ", " + Token;
    }

    public static void ParseSemicolonFields(string appName, ref string nspace, ref string assm, ref string Culture,
        ref string Version, ref string Token)
    {
        // Starting at -1 makes the first search and the first Substring both begin at index 0.
        int start = -1;
        int nspaceEnd = appName.IndexOf(';', start + 1);
        int assmEnd = appName.IndexOf(';', nspaceEnd + 1);
        int cultureEnd = appName.IndexOf(';', assmEnd + 1);
        int versionEnd = appName.IndexOf(';', cultureEnd + 1);
        nspace = appName.Substring(start + 1, nspaceEnd - start - 1);
        assm = appName.Substring(nspaceEnd + 1, assmEnd - nspaceEnd - 1);
        Culture = appName.Substring(assmEnd + 1, cultureEnd - assmEnd - 1);
        Version = appName.Substring(cultureEnd + 1, versionEnd - cultureEnd - 1);
        // Each field runs up to the next ';': "A;B;C;D;E" gives nspace "A" to Token "E".
        // With fewer than four semicolons an index comes back -1 and Substring throws.
        Token = appName.Substring(versionEnd + 1);
    }

    public static long GetDirectorySize(DirectoryInfo fi)
    {
        long size = 0L;
        // GetFiles and GetDirectories list one level only, so the recursion does the descent, and
        // any access error in a subfolder propagates to the caller.
        foreach (FileInfo fileInfo in fi.GetFiles())
        {
            size += fileInfo.Length;
        }

        foreach (DirectoryInfo subdirectory in fi.GetDirectories())
        {
            size += GetDirectorySize(subdirectory);
        }

        return size;
    }

    public static void InsertValue(SqlConnection conn, string tableName, string stringToSend)
    {
        try
        {
            SqlCommand sqlCommand = new SqlCommand("INSERT INTO " + tableName + "(value)VALUES(@value);", conn);
            // A null value is stored as an empty string; the table must have a column named value.
            sqlCommand.Parameters.AddWithValue("@value", stringToSend ?? string.Empty);
            conn.Open();
            sqlCommand.ExecuteNonQuery();
        }
        finally
        {
            conn.Close();
        }
    }

    public static void UpdateValue(SqlConnection conn, string tableName, string stringToSend)
    {
        try
        {
            // There is no WHERE clause, so every row of the table gets the new Value.
            SqlCommand sqlCommand = new SqlCommand("UPDATE " + tableName + " SET Value =@value;", conn);
            sqlCommand.Parameters.AddWithValue("@value", stringToSend ?? string.Empty);
            conn.Open();
            sqlCommand.ExecuteNonQuery();
        }
        finally
        {
            conn.Close();
        }
    }

    public static int ExecuteStoredProcedureReturn(SqlCommand cmd, SqlParameter[] parameters)
    {
        // Always runs without a transaction, so cmd's connection must already be open.
        return DataAccessHelpers.ExecuteStoredProcedureInt(cmd, false, parameters);
    }

    public static int ExecuteStoredProcedureInt(SqlCommand cmd, bool transactional, SqlParameter[] parameters)
    {
        // Convert.ToInt32 turns a null return value into 0.
        return Convert.ToInt32(DataAccessHelpers.ExecuteStoredProcedureValue(cmd, transactional, parameters));
    }

    public static object ExecuteStoredProcedureValue(SqlCommand cmd, bool transactional, SqlParameter[] parameters)
    {
        cmd.CommandType = CommandType.StoredProcedure;
        // parameters must not be null here, unlike in QueryIntColumn.
        foreach (SqlParameter sqlParameter in parameters)
        {
            cmd.Parameters.Add(sqlParameter);
        }

        // The procedure's RETURN value is captured through this ReturnValue parameter, and it is
        // read only after ExecuteNonQuery finishes.
        SqlParameter returnValue = new SqlParameter("@RET_VALUE", SqlDbType.Int);
        returnValue.Direction = ParameterDirection.ReturnValue;
        cmd.Parameters.Add(returnValue);
        // When transactional is false, the connection must already be open, and it stays open
        // afterwards.
        if (transactional)
        {
            cmd.Connection.Open();
            cmd.Transaction = cmd.Connection.BeginTransaction(IsolationLevel.ReadUncommitted);
        }

        try
        {
            cmd.ExecuteNonQuery();
            if (transactional)
            {
                cmd.Transaction.Commit();
            }
        }
        finally
        {
            if (transactional)
            {
                cmd.Connection.Close();
            }
        }

        return returnValue.Value;
    }

    public static DateTime ExecuteProcedureDateTime(SqlCommand cmd, SqlParameter parameter)
    {
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.Parameters.Add(parameter);
        cmd.Connection.Open();
        try
        {
            SqlTransaction transaction = cmd.Connection.BeginTransaction(IsolationLevel.ReadUncommitted);
            cmd.Transaction = transaction;
            // Each row overwrites the result, so the last row's TimeStamp wins; no rows, or a
            // DBNull stamp, gives the current UTC time.
            DateTime result = DateTime.UtcNow;
            SqlDataReader sqlDataReader = cmd.ExecuteReader();
            while (sqlDataReader.Read())
            {
                object timeStamp = sqlDataReader["TimeStamp"];
                result = ((timeStamp == DBNull.Value) ? DateTime.UtcNow : Convert.ToDateTime(sqlDataReader["TimeStamp"]));
            }

            // The reader must be closed before Commit, since the connection can't run other
            // commands while a reader is open.
            sqlDataReader.Close();
            cmd.Transaction.Commit();
            return result;
        }
        finally
        {
            cmd.Connection.Close();
        }
    }

    public static string NormalizeText(string s)
    {
        // Null, blank or "##" input (after trimming) gives the "##" token, the same one
        // PrependEmptyOption inserts.
        if (s == null || s.Trim().Length == 0 || s.Trim() == "##")
        {
            return "##";
        }

        return new TextNormalizer(s).Normalize();
    }

    public static int GetCultureLcid(string culture)
    {
        // A null culture means "en"; an unknown name makes CultureInfo throw
        // CultureNotFoundException.
        return new CultureInfo((culture == null) ? "en" : culture).LCID;
    }

    public static LocalizedFieldKey ParseLocalized(string valueString, CultureInfo defaultCultureInfo)
    {
        // The default culture is filled in before the null check, so a null defaultCultureInfo is
        // always replaced.
        if (defaultCultureInfo == null)
        {
            defaultCultureInfo = new CultureInfo("en");
        }

        if (valueString == null)
        {
            throw new ArgumentNullException("valueString");
        }

        LocalizedFieldKey result = new LocalizedFieldKey();
        if (valueString.Contains("##!"))
        {
            // For "##!Title##!main##!fr", the split gives ["", "Title", "main", "fr"]. Anything
            // before the first marker is ignored, and fewer than three markers makes an index
            // throw.
            string[] parts = Regex.Split(valueString, "##!");
            if (!Regex.IsMatch(parts[2], @"^\w*$"))
            {
                // The value part becomes part of SQL column and parameter names, so it must be a plain name.
                throw new ArgumentException("The value part must be a plain name.", "valueString");
            }

            result.SetKey(parts[1]);
            result.SetValue(parts[2]);
            // An empty culture part, as in "##!Title##!main##!", falls back to the default
            // culture.
            result.SetCulture((parts[3].Length <= 0) ? defaultCultureInfo : new CultureInfo(parts[3]));
        }
        else if (valueString.Contains("#!#"))
        {
            // The two-part form has no value: "#!#Title#!#de" gives ["", "Title", "de"], so the
            // key is Title and the culture is German.
            string[] parts = Regex.Split(valueString, "#!#");
            result.SetKey(parts[1]);
            result.SetCulture((parts[2].Length <= 0) ? defaultCultureInfo : new CultureInfo(parts[2]));
        }
        else
        {
            // Without any marker, the whole string is the key and the default culture applies.
            result.SetKey(valueString);
            result.SetCulture(defaultCultureInfo);
        }

        return result;
    }

    public static LocalizedFieldKey[] ParseLocalizedArray(string[] s, CultureInfo defaultCultureInfo)
    {
        if (s == null)
        {
            return null;
        }

        // Each element is parsed with the same default culture, and the first bad element throws.
        return s.Select(item => ParseLocalized(item, defaultCultureInfo)).ToArray();
    }

    /// <summary>
    /// Parsed files are cached per serviceName in a static dictionary shared by all requests (under
    /// a lock), so edits to a file are not seen until the process restarts. Failures come back as message text,
    /// not exceptions.
    /// </summary>
    public static string GetXmlValue(string lang, string serviceName)
    {
        if (HttpContext.Current == null)
        {
            // Outside a web request there is no Server to map paths, so a message string comes
            // back instead.
            return "HttpContext not found";
        }

        XmlDocument value;
        lock (Documents)
        {
            if (!Documents.TryGetValue(serviceName, out value))
            {
                // Files are looked up under the site's App_Data folder as serviceName plus ".xml";
                // a missing file is not cached, so it is looked for again on each call.
                string text = HttpContext.Current.Server.MapPath("App_Data/" + serviceName + ".xml");
                if (File.Exists(text))
                {
                    value = new XmlDocument();
                    // With no resolver, Load does not fetch external DTDs or entities referenced
                    // by the file.
                    value.XmlResolver = null;
                    value.Load(text);
                    Documents.Add(serviceName, value);
                }
                else
                {
                    return "Couldn't locate the message database (0)";
                }
            }
        }

        // lang is matched against the guid attribute of a message element under SystemMessages;
        // the lookup runs after the lock is released.
        XmlNode xmlNode = value.SelectSingleNode("/SystemMessages/message[@guid='" + lang + "']");
        if (xmlNode == null)
        {
            return "Message couldn't be found: " + lang;
        }

        // InnerXml keeps any markup inside the message, not just its text.
        return xmlNode.InnerXml;
    }

    public static object ConvertFromString<T>(string val)
    {
        // Only string, int and bool are supported; any other T throws. Convert returns 0 or false
        // for null input.
        if (typeof(T) == typeof(string))
        {
            return val;
        }

        if (typeof(T) == typeof(int))
        {
            return Convert.ToInt32(val);
        }

        if (typeof(T) == typeof(bool))
        {
            return Convert.ToBoolean(val);
        }

        throw new ApplicationException("Couldn't convert from string to obj.GetValueFromString");
    }

    public static T ParseTypedValue<T>(string value, ref string name)
    {
        if (value == null)
        {
            return default(T);
        }

        string[] parts = value.Split(':');
        // "#N#:Count:5" with T int sets name to "Count" and returns 5. "#N#:Count" sets the name
        // and returns default(T), and "#N#:t:a:b" drops ":b".
        if (parts.Length > 1 && parts[0] == "#N#")
        {
            name = parts[1];
            if (parts.Length > 2)
            {
                return (T)ConvertFromString<T>(parts[2]);
            }

            return default(T);
        }

        // Unprefixed text is converted whole, e.g. "12" gives 12, and name is left untouched.
        return (T)ConvertFromString<T>(value);
    }

    public static void SendMailToDefault(string to, string subject, string body, MailPriority priority)
    {
        string appName = "WebShare";
        string from = "Company Name";
        // The recipient ends up as the single Bcc entry of a message with no To address.
        SendBccMail(appName, from, to, subject, body, priority);
    }

    public static void SendMailMessage(string senderName, string to, string subject, string body, MailPriority priority)
    {
        // The body is sent as plain text, so <BR> tags are turned into line breaks.
        body = body.Replace("<BR>", "\r\n");
        MailMessage mailMessage = new MailMessage(new MailAddress("Company Name"), new MailAddress(to));
        mailMessage.Subject = subject;
        mailMessage.Priority = priority;
        mailMessage.Sender = new MailAddress(senderName + "Company Name", "Company Name");
        mailMessage.Body = body;
        mailMessage.IsBodyHtml = false;
        using (SmtpClient smtpClient = new SmtpClient())
        {
            smtpClient.Host = "smtp.gmail.com";
            try
            {
                smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                smtpClient.Send(mailMessage);
            }
            catch (SmtpException)
            {
                smtpClient.DeliveryMethod = SmtpDeliveryMethod.PickupDirectoryFromIis;
                smtpClient.Send(mailMessage);
            }
        }
    }

    public static void SendBccMail(string appName, string from, string bccAddress, string subject, string body, MailPriority priority)
    {
        string[] bCCAddress = new string[1];
        bCCAddress[0] = bccAddress;
        SendMailToRecipients(appName, from, subject, body, html: false, priority, bCCAddress);
    }

    public static void SendMailToRecipients(string appName, string from, string subject, string body, bool html, MailPriority priority, string[] bCCAddress)
    {
        body = body.Replace("<BR>", "\r\n");
        MailMessage mailMessage = new MailMessage();
        mailMessage.From = new MailAddress(from);
        mailMessage.Subject = subject;
        mailMessage.Priority = priority;
        mailMessage.Sender = new MailAddress(from, appName);
        mailMessage.Body = body;
        mailMessage.IsBodyHtml = html;
        // Every address goes into Bcc, so recipients don't see each other; an invalid address
        // makes MailAddress throw before anything is sent.
        foreach (string item in bCCAddress)
        {
            mailMessage.Bcc.Add(new MailAddress(item));
        }

        using (SmtpClient smtpClient = new SmtpClient())
        {
            smtpClient.Host = "smtp.gmail.com";
            try
            {
                // Same fallback as SendMailMessage: direct SMTP first, then the IIS pickup
                // directory if SmtpException is thrown.
                smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                smtpClient.Send(mailMessage);
            }
            catch (SmtpException)
            {
                smtpClient.DeliveryMethod = SmtpDeliveryMethod.PickupDirectoryFromIis;
                smtpClient.Send(mailMessage);
            }
        }
    }
}
