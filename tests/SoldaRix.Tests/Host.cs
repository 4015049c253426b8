using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

namespace SoldaRix.Tests
{
    /// <summary>
    /// Runs the program as a user does: the Revit stand-in loading the add-in through its manifest and
    /// replaying a journal on a model, with the server stand-in when a test starts it. One application
    /// data folder per instance (shared by its runs), removed with the server in Dispose.
    /// </summary>
    public sealed class Host : IDisposable
    {
        public static readonly string Root = FindRoot();
        public static readonly string Address = XDocument.Load(Path.Combine(Root, "src", "App.config"))
            .Descendants("add").First(a => (string)a.Attribute("key") == "SoldaRixServerAddress").Attribute("value").Value;
        public static readonly string Model = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Models", "dwelling.xml");

        // Journal lines choosing the typology "Logement", and applying the default naming rules.
        public const string Logement = "command SoldaRix.Commands.SelectBuildingCommand\nset comboBoxBuildings Logement\nclick Valider\n";
        public const string DefaultRules = "command SoldaRix.Commands.AutomaticRoomConfiguration\nclick button_apply\nclick button_Close\n";

        public readonly string Folder = NewFolder();
        private Process mServer;

        private static string FindRoot()
        {
            for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "src", "SoldaRix.csproj")))
                    return d.FullName;
            throw new InvalidOperationException("no src/SoldaRix.csproj above the tests");
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "soldarix-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static ProcessStartInfo Mono(string exe, string arguments)
        {
            return new ProcessStartInfo("mono", "\"" + Path.Combine(Root, exe) + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
        }

        public void StartServer()
        {
            Assert.False(PortInUse(), "something already listens on " + Address);
            mServer = Process.Start(Mono("stubs/Server/bin/Debug/net48/SoldaRixServer.exe", Address));
            Task<string> line = mServer.StandardOutput.ReadLineAsync();
            Assert.True(line.Wait(30000) && line.Result != null && line.Result.StartsWith("listening"), "the server did not start");
        }

        public void StopServer()
        {
            if (mServer == null)
                return;
            if (!mServer.HasExited)
                mServer.Kill();
            mServer.WaitForExit();
            mServer.Dispose();
            mServer = null;
        }

        /// <summary>Whether something answers on the server's port.</summary>
        public static bool PortInUse()
        {
            Uri uri = new Uri(Address);
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(uri.Host, uri.Port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>Replays the journal on the model (the test model by default) in the instance's folder; returns what the host printed.</summary>
        public string[] Run(string journal, string model = null)
        {
            string journalFile = Path.Combine(Folder, "journal.txt");
            File.WriteAllText(journalFile, journal);
            ProcessStartInfo start = Mono("stubs/RevitHost/bin/Debug/net48/RevitHost.exe",
                "\"" + Path.Combine(Root, "src/bin/Debug/net48/SoldaRix.addin") + "\" \"" + (model ?? Model) + "\" \"" + journalFile + "\"");
            start.WorkingDirectory = Folder;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["HOME"] = Folder;
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Folder, ".config");
            // The add-in's users are French: Revit runs in a French culture (decimal comma).
            start.EnvironmentVariables["LANG"] = "fr_FR.UTF-8";
            List<string> output = new List<string>();
            using (Process host = Process.Start(start))
            {
                host.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
                host.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Add("stderr: " + e.Data); };
                host.BeginOutputReadLine();
                host.BeginErrorReadLine();
                if (!host.WaitForExit(60000))
                {
                    host.Kill();
                    host.WaitForExit();
                    Assert.Fail("the host did not end in 60 s:\n" + string.Join("\n", output));
                }
                host.WaitForExit();
            }
            return output.ToArray();
        }

        public void Dispose()
        {
            StopServer();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }

        // ---- checks on what the host printed ----

        /// <summary>The lines starting with the prefix, in order (one per print for a room or a wall).</summary>
        public static List<string> Lines(string[] output, string prefix)
        {
            return output.Where(l => l.StartsWith(prefix)).ToList();
        }

        /// <summary>The one line starting with the prefix.</summary>
        public static string Line(string[] output, string prefix)
        {
            List<string> lines = Lines(output, prefix);
            Assert.True(lines.Count == 1, lines.Count + " lines \"" + prefix + "\" in:\n" + string.Join("\n", output));
            return lines[0];
        }

        public static void Has(string[] output, string text, int count = 1)
        {
            int found = output.Count(l => l.Contains(text));
            Assert.True(found == count, found + " lines with \"" + text + "\" (" + count + " expected) in:\n" + string.Join("\n", output));
        }

        /// <summary>Every journal line was done, and the only failures are WPF's, missing under Mono.</summary>
        public static void OnlyWpfFailures(string[] output)
        {
            foreach (string line in output)
            {
                bool wpf = line.Contains("PresentationCore") || line == "exception: System.TypeLoadException: Failure has occurred while loading a type.";
                Assert.True(!line.StartsWith("failed:") && (!line.StartsWith("exception:") || wpf), "\"" + line + "\" in:\n" + string.Join("\n", output));
            }
            Assert.Contains("> end", output);
        }
    }
}
