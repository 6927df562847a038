/*
 * Checks a condition and returns silently when it holds. When it fails, it writes an error line
 * through Trace and throws an exception that matches the check: a caller-chosen type,
 * InvalidOperationException for state, or ArgumentException, ArgumentOutOfRangeException or
 * ArgumentNullException for arguments.
 */
using System;
using System.Diagnostics;
using Dorvara.Annotations;

internal static class Contracts
{
    [AssertionMethod]
    public static void AssertOrThrow<TException>([AssertionCondition(AssertionConditionType.IS_TRUE)] bool condition, string message)
        where TException : Exception, new()
    {
        if (!condition)
        {
            string text;
            if (message != null)
            {
                text = StringTable.GetString(-426037695) + message;
            }
            else
            {
                text = StringTable.GetString(-426037716);
            }

            Trace.TraceError(text);
            // The exception is built with its parameterless constructor, so the message appears
            // only in the trace output, not in the thrown exception.
            throw Activator.CreateInstance<TException>();
        }
    }

    [AssertionMethod]
    public static void AssertState([AssertionCondition(AssertionConditionType.IS_TRUE)] bool condition, string message)
    {
        AssertOrThrow<InvalidOperationException>(condition, message);
    }

    [AssertionMethod]
    public static void AssertArgument([AssertionCondition(AssertionConditionType.IS_TRUE)] bool condition, string parameterName, string message)
    {
        if (!condition)
        {
            string suffix;
            // A null message leaves just the prefix and the parameter name in the trace.
            if (message != null)
            {
                suffix = StringTable.GetString(-426037775) + message;
            }
            else
            {
                suffix = string.Empty;
            }

            Trace.TraceError(StringTable.GetString(-426037735) + parameterName + suffix);
            // ArgumentException takes the message first and the parameter name second, the reverse
            // of the range and null exceptions below.
            throw new ArgumentException(message, parameterName);
        }
    }

    [AssertionMethod]
    public static void AssertArgumentRange([AssertionCondition(AssertionConditionType.IS_TRUE)] bool condition, string parameterName, string message)
    {
        if (!condition)
        {
            string suffix;
            if (message != null)
            {
                suffix = StringTable.GetString(-426037775) + message;
            }
            else
            {
                suffix = string.Empty;
            }

            Trace.TraceError(StringTable.GetString(-426037786) + parameterName + suffix);
            throw new ArgumentOutOfRangeException(parameterName, message);
        }
    }

    [AssertionMethod]
    public static void AssertNotNull<T>([AssertionCondition(AssertionConditionType.IS_NOT_NULL)] T value, string parameterName, string message) where T : class
    {
        // Casting to object tests the reference itself, so an overloaded equality operator on T
        // cannot change the null check.
        if ((object)value == null)
        {
            string suffix;
            if (message != null)
            {
                suffix = StringTable.GetString(-426037775) + message;
            }
            else
            {
                suffix = string.Empty;
            }

            Trace.TraceError(StringTable.GetString(-426037836) + parameterName + suffix);
            throw new ArgumentNullException(parameterName, message);
        }
    }
}
