using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>Jobs that need the example host as a program of its own (Kolej finds its template beside it).</summary>
    public class HostProcessTests
    {
        internal static string RunHost(params string[] args)
        {
            var start = new ProcessStartInfo("mono", "Host.exe " + string.Join(" ", args))
            {
                WorkingDirectory = Path.GetDirectoryName(typeof(Host.Program).Assembly.Location),
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            using (var host = Process.Start(start))
            {
                string output = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
                Assert.Equal(0, host.ExitCode);
                return output;
            }
        }

        [Fact]
        public void KolejBuildsItsProxyLibraryBesideSubassemblyDllAndForwardsDraw()
        {
            string dir = Path.GetDirectoryName(typeof(Host.Program).Assembly.Location);
            string proxy = Path.Combine(dir, "fa56e29e0c08401cbf4230e2f0da0461_Proxy.dll");
            if (File.Exists(proxy))
                File.Delete(proxy);
            string output = RunHost("Kolej");
            Assert.True(File.Exists(proxy));
            Assert.Contains("Draw: Kolej, fa56e29e0c08401cbf4230e2f0da0461.xaml, version 10.4.442.0", output);

            // A deployed machine may have the library without the template: the library is loaded as it is.
            string template = Path.Combine(dir, "ProxyDllTemplate.tpl");
            File.Move(template, template + ".away");
            try
            {
                Assert.Contains("Draw: Kolej", RunHost("Kolej"));
            }
            finally
            {
                File.Move(template + ".away", template);
            }
        }
    }
}
