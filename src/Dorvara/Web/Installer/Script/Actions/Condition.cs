/*
 * Evaluates an installer script condition to true or false. A condition either has a Test string,
 * expanded for `%name%` variables through its owning group and then read as a function call such
 * as `name(args)` or as the literal "true", or has child conditions joined left to right by each
 * child's Operator. Function tests check files, assembly or file versions, registry keys, string
 * equality and the native OS architecture, using native version.dll and kernel32 calls.
 * owningGroup must be set before Evaluate runs, and each parent passes its owningGroup on to its
 * children.
 */
using System;
using System.Text.RegularExpressions;
using System.Management;
using System.Reflection;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Dorvara.Web.Installer.Script.Actions
{
    public sealed class Condition
    {
        private static readonly Regex binaryPattern = new Regex(@"\((\d+)(\&|\|)(\d+)\)", RegexOptions.Compiled);
        /// <summary>
        /// Set by the caller; used for variable expansion, for reaching Root, and handed on to
        /// child conditions in Evaluate.
        /// </summary>
        internal ActionGroup owningGroup;
        internal Install owningInstall;
        private string test;

        public Condition()
        {
        }

        public Condition(string test)
        {
            this.test = test;
        }

        /// <summary>
        /// With no owning group the test is returned unexpanded.
        /// </summary>
        private string ReplaceVariables(string test)
        {
            if (test == null)
                return null;

            if (owningGroup == null)
                return test;

            return owningGroup.ReplaceVariables(test);
        }

        [XmlAttribute]
        public string Test
        {
            get
            {
                return test;
            }
            set
            {
                test = value;
            }
        }

        /// <summary>
        /// Returned for any function-style test while offline installer files are being collected,
        /// so no file, version or registry check is run.
        /// </summary>
        private bool offlineValue;

        [XmlAttribute]
        public bool OfflineValue
        {
            get
            {
                return offlineValue;
            }
            set
            {
                offlineValue = value;
            }
        }

        public string GetExpandedTest()
        {
            return ReplaceVariables(Test);
        }

        /// <summary>
        /// Applied by the parent when it combines child results; Evaluate does not apply a
        /// condition's own Not.
        /// </summary>
        private bool not;
        [XmlAttribute]
        public bool Not
        {
            get
            {
                return not;
            }
            set
            {
                not = value;
            }
        }

        public enum Operators { None, And, Or }

        /// <summary>
        /// Describes the link between the previous sibling and this condition, so the first child's
        /// Operator is never read.
        /// </summary>
        private Operators conditionOperator;
        [XmlAttribute]
        public Operators Operator
        {
            get
            {
                return conditionOperator;
            }
            set
            {
                conditionOperator = value;
            }
        }
        
        private Condition[] conditions;
        [XmlElement("Condition", typeof(Condition))]
        public Condition[] Conditions
        {
            get
            {
                return conditions;
            }
            set
            {
                conditions = value;
            }
        }

        [DllImport("version.dll", EntryPoint = "GetFileVersionInfo")]
        private static extern bool GetFileVersionInfo(string fileName, uint dwHandleReserved, uint dwLen, IntPtr lpData);
        [DllImport("version.dll", EntryPoint = "GetFileVersionInfoSize")]
        private static extern uint GetFileVersionInfoSize(string fileName, out uint handleIgnored);
        [DllImport("version.dll", EntryPoint = "VerQueryValue")]
        private static extern bool VerQueryValue(IntPtr pBlock, string pSubBlock, out IntPtr pValue, out int len);

        /// <summary>
        /// Splits at the first '(' and the last ')', so "version-lt(a.dll,1.2)" gives
        /// ["version-lt", "a.dll,1.2"]; text without a matching pair yields null.
        /// </summary>
        private static string[] ParsePattern(string pattern)
        {
            int openPos = pattern.IndexOf('(');
            int lastPos = pattern.LastIndexOf(')');
            if ((openPos != -1) && (lastPos != -1) && (lastPos > openPos))
            {
                return new string[] { pattern.Substring(0, openPos), pattern.Substring(openPos + 1, lastPos - openPos - 1) };
            }

            return null;
        }

        private static Version GetAssemblyVersion(string path)
        {
            try
            {
                AssemblyName assemblyName = AssemblyName.GetAssemblyName(path);

                return assemblyName.Version;
            }
            catch (BadImageFormatException)
            {
                // Not a .NET Framework assembly, try to get file version instead
                uint dummy;
                uint versionInfoSize = GetFileVersionInfoSize(path, out dummy);

                IntPtr block = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)versionInfoSize);

                bool success = GetFileVersionInfo(path, dummy, versionInfoSize, block);
                uint major = 0;
                uint minor = 0;
                uint build = 0;
                uint revision = 0;
                if (success)
                {
                    int versionSize = 0;
                    IntPtr pValue = IntPtr.Zero;
                    success = VerQueryValue(block, @"\", out pValue, out versionSize);
                    if (success)
                    {
                        // Offsets 8 and 12 of the fixed file info block are the high and low file
                        // version words. For example, MS = 0x00020001 gives major 2 and minor 1.
                        uint fileVersionMS = (uint)System.Runtime.InteropServices.Marshal.ReadInt32(pValue, 8);
                        uint fileVersionLS = (uint)System.Runtime.InteropServices.Marshal.ReadInt32(pValue, 12);
                        major = (fileVersionMS & 0xFFFF0000) >> 0x10;
                        minor = (fileVersionMS & 0xFFFF);
                        build = (fileVersionLS & 0xFFFF0000) >> 0x10;
                        revision = (fileVersionLS & 0xFFFF);
                    }
                }
                System.Runtime.InteropServices.Marshal.FreeHGlobal(block);

                return new Version((int)major, (int)minor, (int)build, (int)revision);
            }
        }

        internal bool Evaluate(bool undoing)
        {
            // The test is variable-expanded before parsing, so function arguments can contain
            // `%name%` tokens.
            string test = GetExpandedTest();

            if (test != null)
            {
                var pair = ParsePattern(test.Trim());

                if(pair != null)
                {
                    // Reaches Root through owningGroup, so a function-style test needs an owning
                    // group.
                    if (owningGroup.Root.CollectingOfflineInstallerFiles)
                        return OfflineValue;

                    var conditionType = pair[0];
                    var paramList = pair[1];

                    switch (conditionType)
                    {
                        case "file":
                            bool usingTemporaryDirectory;
                            System.IO.DirectoryInfo directory = owningGroup.GetAbsoluteDirectory(paramList.Trim(), out usingTemporaryDirectory);

                            // The trimmed argument is used both to resolve the directory and as
                            // the file path combined with it.
                            return directory != null && System.IO.File.Exists(System.IO.Path.Combine(directory.FullName, paramList.Trim()));
                        case "version-lt":
                        {
                            var parts = paramList.Trim().Split(new char[] { ',' });

                            // Only version-lt falls back to the file version for unmanaged files.
                            // "version" and "version-ne" call GetAssemblyName directly, so an
                            // unmanaged file throws there.
                            return GetAssemblyVersion(parts[0].Trim()) < new Version(parts[1].Trim());
                        }
                        case "version":
                        {
                            var parts = paramList.Trim().Split(new char[] { ',' });

                            var assemblyName = AssemblyName.GetAssemblyName(parts[0].Trim());
                            var version = new Version(parts[1].Trim());

                            return assemblyName.Version == version;
                        }
                        case "version-ne":
                        {
                            var parts = paramList.Trim().Split(new char[] { ',' });

                            var assemblyName = AssemblyName.GetAssemblyName(parts[0].Trim());
                            var version = new Version(parts[1].Trim());

                            return assemblyName.Version != version;
                        }
                        case "equals":
                        {
                            // Parts are compared untrimmed, so "a,a" is true but "a, a" is false,
                            // and a value containing a comma gives more than two parts and throws.
                            var parts = paramList.Trim().Split(new char[] {','});
                            if(parts.Length == 2)
                            {
                                return (parts[0] == parts[1]);
                            }
                            throw new ApplicationException("Invalid equals syntax");
                        }
                        case "os-architecture":
                        {
                            return GetOSArchitecture() == OSArchitecture.x64;
                        }
                        case "registry-key-exists":
                        {
                            return RegistryInterface.HasRegistryKey(paramList);
                        }
                        case "not-empty":
                        {
                            // The argument, already expanded with the whole test, is run through
                            // variable replacement once more before its length is checked.
                            string value = paramList;
                            if (owningGroup != null)
                                value = owningGroup.ReplaceVariables(value);

                            return value != null && value.Length > 0;
                        }
                        default:
                            throw new InvalidOperationException("Invalid condition type: " + pair[0] + ". Should be on of \"file\", \"version-lt\", \"version\", \"equals\", \"os-architecture\"");

                    }
                }
                // Text without a parenthesised call is compared case-insensitively with "true";
                // any other text, such as "yes", is false.
                return test.ToLower() == "true";
            }
            else if (Conditions != null)
            {
                bool currentResult = true;
                for (int i = 0; i < Conditions.Length; i++)
                {
                    Condition condition = Conditions[i];
                    condition.owningGroup = owningGroup;

                    bool conditionResult = condition.Evaluate(undoing);
                    if (condition.Not)
                        conditionResult = !conditionResult;

                    // Each child's result is combined using the next child's Operator, with no
                    // precedence. For A, B(And), C(Or): A false returns false; otherwise B true
                    // returns true; otherwise C's result is returned.
                    Operators conditionOp = i < Conditions.Length - 1 ? Conditions[i + 1].Operator : Operators.None;

                    switch (conditionOp)
                    {
                        case Operators.None:
                            return conditionResult;
                        case Operators.And:
                            if (!conditionResult)
                                return false;
                            break;
                        case Operators.Or:
                            if (conditionResult)
                                return true;
                            break;
                    }
                }
                // Only reached when Conditions is empty, which counts as true.
                return currentResult;
            }

            // Thrown when there is neither a Test nor a Conditions array.
            throw new ApplicationException("Score4: Invalid condition, not enough arguments.");
        }

        /// <summary>
        /// Mirrors the native system info structure field by field for marshalling, so field order
        /// and types must not change.
        /// </summary>
        internal struct SystemInfo
        {
            public ushort ProcessorArchitecture;
            public ushort Reserved;
            public uint PageSize;
            public IntPtr MinimumApplicationAddress;
            public IntPtr MaximumApplicationAddress;
            public UIntPtr ActiveProcessorMask;
            public uint NumberOfProcessors;
            public uint ProcessorType;
            public uint AllocationGranularity;
            public ushort ProcessorLevel;
            public ushort ProcessorRevision;
        }

        [DllImport("kernel32.dll", EntryPoint = "GetNativeSystemInfo")]
        internal static extern void GetNativeSystemInfo(ref SystemInfo si);

        internal enum OSArchitecture
        {
            x86, x64, ia64
        }

        /// <summary>
        /// The native call reports the machine's architecture even to a 32-bit process on 64-bit
        /// Windows. Any value other than the Intel or AMD64 codes maps to ia64, and the
        /// "os-architecture" test is true only for x64.
        /// </summary>
        private static OSArchitecture GetOSArchitecture()
        {
            const ushort PROCESSOR_ARCHITECTURE_INTEL = 0;
            const ushort PROCESSOR_ARCHITECTURE_AMD64 = 9;

            SystemInfo si = new SystemInfo();
            GetNativeSystemInfo(ref si);

            switch (si.ProcessorArchitecture)
            {
                case PROCESSOR_ARCHITECTURE_AMD64:
                    return OSArchitecture.x64;

                case PROCESSOR_ARCHITECTURE_INTEL:
                    return OSArchitecture.x86;

                default:
                    return OSArchitecture.ia64;
            }
        }    
    }
}
