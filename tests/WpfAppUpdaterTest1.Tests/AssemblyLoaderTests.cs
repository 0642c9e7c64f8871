/*
 * Checks that the resolver produces an assembly the process has not loaded yet. It confirms the
 * assembly is absent, asks for it by full name, and expects a matching assembly with no file
 * location.
 */
using System;
using Costura;
using Xunit;

namespace WpfAppUpdaterTest1.Tests
{
    public class AssemblyLoaderTests
    {
        [Fact]
        public void AnEmbeddedAssemblyIsLoadedFromItsCompressedResource()
        {
            const string name = "Serilog.Sinks.File";
            // If this assembly were already loaded, the test could not show that it came from a
            // resource.
            Assert.DoesNotContain(AppDomain.CurrentDomain.GetAssemblies(), a => a.GetName().Name == name);

            var assembly = AssemblyLoader.ResolveAssembly(null, new ResolveEventArgs(name + ", Version=5.0.0.0, Culture=neutral, PublicKeyToken=24c2f752a8e58a10"));

            Assert.Equal(name, assembly.GetName().Name);
            // 从字节加载的程序集没有文件位置
            Assert.Equal(string.Empty, assembly.Location);
        }
    }
}
