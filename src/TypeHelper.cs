using System;
using System.Collections.Generic;
using System.Reflection;

internal static class TypeHelper
{
    private static readonly Dictionary<string, Type> aliases = new Dictionary<string, Type>
    {
        { "bool", typeof(bool) }, { "byte", typeof(byte) }, { "sbyte", typeof(sbyte) }, { "char", typeof(char) },
        { "short", typeof(short) }, { "ushort", typeof(ushort) }, { "int", typeof(int) }, { "uint", typeof(uint) },
        { "long", typeof(long) }, { "ulong", typeof(ulong) }, { "float", typeof(float) }, { "double", typeof(double) },
        { "decimal", typeof(decimal) }, { "string", typeof(string) }, { "object", typeof(object) }
    };

    /// <summary>
    /// The type of that name, looked up in this assembly, mscorlib, then every loaded assembly;
    /// null when none has it.
    /// </summary>
    public static Type FindType(string name)
    {
        Type type = Type.GetType(name);
        if (type != null)
            return type;

        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            type = assembly.GetType(name);
            if (type != null)
                return type;
        }

        return null;
    }

    /// <summary>
    /// Turns a C# keyword alias such as "int" into the full type name; other names stay as given.
    /// </summary>
    public static string ExpandTypeAlias(string name)
    {
        Type type;
        return aliases.TryGetValue(name, out type) ? type.FullName : name;
    }
}
