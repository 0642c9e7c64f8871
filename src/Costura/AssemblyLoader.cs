/*
 * Serves assemblies the runtime cannot find by itself, using resources embedded in the executing
 * assembly. Attach hooks ResolveAssembly into the current AppDomain's AssemblyResolve event once.
 * For each request, ResolveAssembly first returns an assembly already loaded with the same name
 * and culture. Otherwise it builds a lowercase, culture-prefixed key, looks it up in the tables
 * filled by the static constructor, inflates the matching resource and loads it, together with its
 * symbols when a symbol entry exists. Requests that no resource could satisfy are remembered in
 * nullCache, so repeats return null at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;

namespace Costura
{
    static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache, because resolve events can be raised on several threads at once. The
        /// two name tables are only written in the static constructor and are only read afterwards.
        /// </summary>
        static object nullCacheLock = new object();
        /// <summary>
        /// Keyed by the full requested name exactly as passed in ResolveEventArgs.Name. Only the
        /// key matters; the value is always true.
        /// </summary>
        static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
		/// <summary>
		/// Maps a lowercase simple name to its manifest resource name. Lookups prefix the key with
		/// the culture name for satellite requests. symbolNames uses the same keys for symbol
		/// files.
		/// </summary>
		static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
		static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        /// <summary>
        /// Maps a null culture to an empty string, so neutral names compare equal whether
        /// CultureInfo is null or the invariant culture, whose Name is empty.
        /// </summary>
        static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
            {
                return "";
            }
            return culture.Name;
        }

        /// <summary>
        /// Linear scan of the loaded assemblies, matching simple name and culture without regard to
        /// case. Version and public key token are ignored, so any loaded version satisfies the
        /// request.
        /// </summary>
        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var loadedAssemblies = currentDomain.GetAssemblies();

            foreach (var assembly in loadedAssemblies)
            {
                var assemblyName = assembly.GetName();

                if (string.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }
            return null;
        }

        /// <summary>
        /// Stops when Read returns 0, which means the source is exhausted.
        /// </summary>
        static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            int read;

            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Names ending in .compressed are deflate data. They are fully inflated into a
        /// MemoryStream rewound to 0, so callers can read Length from the start. Other names return
        /// the raw resource stream, or null when no such resource exists.
        /// </summary>
        static Stream LoadStream(string fullName)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            if (fullName.EndsWith(".compressed"))
            {
                // Both the resource stream and the deflate stream are disposed on leaving this
                // block, which is why the data is copied out first.
                using (var compressedStream = executingAssembly.GetManifestResourceStream(fullName))
                using (var deflateStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
                {
                    var memStream = new MemoryStream();
                    CopyTo(deflateStream, memStream);
                    memStream.Position = 0;
                    return memStream;
                }
            }

            return executingAssembly.GetManifestResourceStream(fullName);
        }

		/// <summary>
		/// Returns null when the table has no entry for name; callers read that as "not embedded".
		/// </summary>
		static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
		{
			if (resourceNames.TryGetValue(name, out var resourceName))
			{
				return LoadStream(resourceName);
			}
			return null;
		}


		/// <summary>
		/// Sizes the buffer from stream.Length, so it needs a stream that reports its length, such
		/// as the MemoryStream produced for compressed resources.
		/// </summary>
		static byte[] ReadStream(Stream stream)
		{
			var buffer = new byte[stream.Length];
			stream.Read(buffer, 0, buffer.Length);
			return buffer;
		}

		static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // Builds the lookup key. For example, Serilog.Sinks.File with culture de-DE gives
            // "de-DE.serilog.sinks.file", while a neutral culture gives "serilog.sinks.file",
            // which matches a table entry.
            var fullName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                fullName = requestedAssemblyName.CultureInfo.Name + "." + fullName;
            }

			byte[] assemblyData;
			// The assembly bytes are read and the stream is closed before symbols are looked up. A
			// missing assembly resource returns null without touching the symbol table.
			using (var stream = LoadStream(assemblyNames, fullName))
			{
				if (stream == null)
				{
					return null;
				}

				assemblyData = ReadStream(stream);
			}

			// Symbols are optional. When present, both byte arrays go to Assembly.Load together;
			// otherwise only the image is loaded.
			using (var stream = LoadStream(symbolNames, fullName))
			{
				if (stream != null)
				{
					var symbolData = ReadStream(stream);
					return Assembly.Load(assemblyData, symbolData);
				}
			}

			return Assembly.Load(assemblyData);
        }

        /// <summary>
        /// Order of checks: the negative cache, then already loaded assemblies, then embedded
        /// resources. A resource miss is cached under the full requested name before the
        /// retargetable fallback runs.
        /// </summary>
        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            lock (nullCacheLock)
            {
                // A name that failed once returns null immediately, skipping both the domain scan
                // and the resource lookup.
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            var name = new AssemblyName(e.Name);
			var existingAssembly = ReadExistingAssembly(name);
			if (existingAssembly != null)
			{
				return existingAssembly;
			}

			var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, name);
            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    nullCache[e.Name] = true;
                }

                // Only retargetable references get another attempt, through the normal
                // Assembly.Load(name). Other misses return null, so the runtime's load fails.
                if ((name.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    assembly = Assembly.Load(name);
                }
            }

            return assembly;
        }

		/// <summary>
		/// Stays 0 until the first Attach, then becomes 1. Interlocked.Exchange sets the flag and
		/// reads the old value in one atomic step.
		/// </summary>
		static int isAttached;

		/// <summary>
		/// Fills the lookup tables before any member runs. Keys are lowercase simple names and
		/// values are resource names; only some keys have a symbol entry.
		/// </summary>
		static AssemblyLoader()
		{
			assemblyNames.Add("costura", "costura.costura.dll.compressed");
			symbolNames.Add("costura", "costura.costura.pdb.compressed");
			assemblyNames.Add("serilog", "costura.serilog.dll.compressed");
			assemblyNames.Add("serilog.sinks.file", "costura.serilog.sinks.file.dll.compressed");
			symbolNames.Add("serilog.sinks.file", "costura.serilog.sinks.file.pdb.compressed");
			assemblyNames.Add("system.buffers", "costura.system.buffers.dll.compressed");
			assemblyNames.Add("system.diagnostics.diagnosticsource", "costura.system.diagnostics.diagnosticsource.dll.compressed");
			assemblyNames.Add("system.memory", "costura.system.memory.dll.compressed");
			assemblyNames.Add("system.numerics.vectors", "costura.system.numerics.vectors.dll.compressed");
			assemblyNames.Add("system.runtime.compilerservices.unsafe", "costura.system.runtime.compilerservices.unsafe.dll.compressed");
		}

		/// <summary>
		/// Exchange returns the previous value, so every call after the first sees 1 and returns
		/// early. Concurrent callers therefore add the handler at most once.
		/// </summary>
		public static void Attach()
		{
			if (Interlocked.Exchange(ref isAttached, 1) == 1)
			{
				return;
			}
			var domain = AppDomain.CurrentDomain;
			domain.AssemblyResolve += ResolveAssembly;
		}
    }
}
