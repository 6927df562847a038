using System;

[Flags]
internal enum ResourceFlags
{
    NoCaller = 1,
    ReflectionCaller = 2,
    ExternalCaller = 4,
    InternalCaller = 8
}
