/*
 * Shared test infrastructure. ShopSite starts shops.py with the catalog data file, reads the port
 * from its first output line and makes it the default proxy, so every WebRequest is routed to it;
 * xUnit shares one instance across the Site collection. Helpers finds the solution folder, starts
 * Python processes with redirected output and swaps setting.ini for the length of an action. Test
 * parallelisation is turned off for the whole assembly because the proxy, PATH, the registry and
 * the setting file are shared by the whole process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Velnefen.Tests
{
    /// <summary>
    /// Starts the shop sites' stand-in (stubs/shops) on a free loopback port with the tests' catalog,
    /// and makes it the HTTP proxy, as http_proxy would.
    /// </summary>
    public sealed class ShopSite : IDisposable
    {
        private readonly Process _server;

        public ShopSite()
        {
            this._server = Helpers.StartPython(Path.Combine(Helpers.Root, "stubs", "shops", "shops.py"),
                Path.Combine(Helpers.Data, "catalog.json"));
            // Blocks until the server prints its first line, which must be listening on followed
            // by the port; int.Parse throws for any other form.
            string line = this._server.StandardOutput.ReadLine();
            int port = int.Parse(line.Substring("listening on ".Length));
            // Set process-wide, so it applies to every request made after this point.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
        }

        public void Dispose()
        {
            this._server.Kill();
        }
    }

    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<ShopSite>
    {
    }

    public static class Helpers
    {
        public static string Root
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                // Walks up from the output folder one parent at a time until a folder holds the
                // solution file.
                while (!File.Exists(Path.Combine(dir, "Velnefen.sln")))
                    dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
                return dir;
            }
        }

        public static string Data
        {
            get { return Path.Combine(Root, "tests", "Velnefen.Tests", "data"); }
        }

        public static Process StartPython(params string[] args)
        {
            // Each argument is wrapped in double quotes so paths with spaces stay single
            // arguments; output is redirected so ShopSite can read the port line.
            ProcessStartInfo psi = new ProcessStartInfo("/usr/bin/python3", "\"" + string.Join("\" \"", args) + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            return Process.Start(psi);
        }

        /// <summary>
        /// Runs an action with setting.ini of the working folder replaced by the given text.
        /// </summary>
        public static void WithSetting(string ini, Action action)
        {
            string path = Path.GetFullPath("setting.ini");
            // null records that no file existed, so finally deletes the file instead of restoring
            // it.
            string saved = File.Exists(path) ? File.ReadAllText(path) : null;
            File.WriteAllText(path, ini);
            try
            {
                action();
            }
            finally
            {
                if (saved == null)
                    File.Delete(path);
                else
                    File.WriteAllText(path, saved);
            }
        }
    }
}
