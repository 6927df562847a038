/*
 * Answers AppDomain resource-resolve requests by mapping the requested resource name to an
 * assembly that is loaded on demand. Register hooks the handler. On the first request the
 * name-to-entry table is built once under a lock. After that, each request is looked up, checked
 * against the call stack and served by the entry's cached Assembly.Load. Unknown names, or
 * requests made without this assembly on the stack, get null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

static class AssemblyResolver
{
	private static readonly Assembly CoreAssembly = typeof(AssemblyResolver).Assembly;
	/// <summary>
	/// Null until the first resolve. It is volatile so the double-checked read in
	/// EnsureLoadersInitialized sees the fully built dictionary.
	/// </summary>
	private static volatile Dictionary<string, AssemblyEntry> loaders;

	internal static void Register()
	{
		AppDomain.CurrentDomain.ResourceResolve += HandleResourceResolve;
	}

	private static Assembly HandleResourceResolve(object sender, ResolveEventArgs args)
	{
		AssemblyEntry loader;
		EnsureLoadersInitialized();

		if (!loaders.TryGetValue(args.Name, out loader))
		{
			return null;
		}

		if (!IsCoreAssemblyInStackTrace())
		{
			return null;
		}

		return loader.LoadAssembly();
	}

	private static void EnsureLoadersInitialized()
	{
		if (loaders == null)
		{
			lock (CoreAssembly)
			{
				if (loaders == null)
				{
					// The literal is parsed as ':'-separated entries of the form
					// "assemblyName|resource1|resource2…", so several resource names can share one
					// AssemblyEntry. An entry with no '|' adds no keys, and Dictionary.Add throws
					// on a duplicate resource name.
					string[] entries = "Dorvara.Annotations".Split(':');
					Dictionary<string, AssemblyEntry> entryMap = new Dictionary<string, AssemblyEntry>(4, StringComparer.Ordinal);
					foreach (string entry in entries)
					{
						string[] parts = entry.Split('|');
						AssemblyEntry assemblyEntry = new AssemblyEntry(parts[0]);
						for (int index = 1; index != parts.Length; index++)
						{
							entryMap.Add(parts[index], assemblyEntry);
						}
					}
					loaders = entryMap;
				}
			}
		}
	}

	private static bool IsCoreAssemblyInStackTrace()
	{
		try
		{
			StackFrame[] frames = new StackTrace().GetFrames();
			// Starts at 2 to skip this method and HandleResourceResolve. If walking the stack
			// throws, the check passes.
			for (int i = 2; i < frames.Length; i++)
			{
				if (frames[i].GetMethod().Module.Assembly == CoreAssembly)
				{
					return true;
				}
			}
			return false;
		}
		catch
		{
			return true;
		}
	}

	private sealed class AssemblyEntry
	{
		private readonly string assemblyName;

		private volatile Assembly assembly;

		internal AssemblyEntry(string assemblyName)
		{
			this.assemblyName = assemblyName;
		}

		internal Assembly LoadAssembly()
		{
			if ((object)this.assembly == null)
			{
				lock (this)
				{
					if ((object)this.assembly == null)
					{
						this.assembly = Assembly.Load(this.assemblyName);
					}
				}
			}
			return this.assembly;
		}
	}
}
