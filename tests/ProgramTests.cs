/*
 * Tests run the built AppDel.dll through dotnet as a child process, with REGISTRY_ROOT pointing at
 * a fresh temporary folder. The RegistryKey class then reads the uninstall entries that Entry
 * writes there as folders and text files. Each test builds entries, runs the program with
 * arguments and typed input, and checks the captured output and which key folders still exist.
 * Root is deleted in Dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace AppDel.Tests
{
    // Runs the built AppDel.dll as a child process (Main calls Environment.Exit) against a
    // registry folder laid out in a temporary folder, with stubs/ on its PATH.
    public class ProgramTests : IDisposable
    {
        private const string Uninstall = "SOFTWARE/Microsoft/Windows/CurrentVersion/Uninstall";
        private const string Uninstall32 = "SOFTWARE/WOW6432Node/Microsoft/Windows/CurrentVersion/Uninstall";
        private const string Usage = "USAGE: AppDel [print|remove|confirm] \"Program name\"";
        /// <summary>
        /// Each test instance makes its own folder, so no test sees another's entries.
        /// </summary>
        private readonly string Root = Directory.CreateTempSubdirectory("appdel").FullName;

        public void Dispose() => Directory.Delete(Root, true);

        /// <summary>
        /// A null displayName writes no DisplayName file, so that key reads as having no name. The
        /// key folder's path is returned so a test can check whether an uninstall removed it.
        /// </summary>
        private string Entry(string hive, string key, string displayName, string uninstallString)
        {
            string keyPath = Path.Combine(Root, hive, key);
            Directory.CreateDirectory(keyPath);
            if (displayName != null) File.WriteAllText(Path.Combine(keyPath, "DisplayName"), displayName);
            File.WriteAllText(Path.Combine(keyPath, "UninstallString"), uninstallString);
            return keyPath;
        }

        private string Run(string input, params string[] args)
        {
            // Standard input is redirected so confirm answers can be typed in, and standard output
            // so the test can read what was printed.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "AppDel.dll"));
            foreach (string arg in args) start.ArgumentList.Add(arg);
            start.Environment["REGISTRY_ROOT"] = Root;
            // The stubs folder comes first on PATH, so commands named in uninstall strings are
            // looked up there before anywhere else.
            start.Environment["PATH"] = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs"))
                + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            using Process process = Process.Start(start);
            process.StandardInput.Write(input);
            // Closing input gives end-of-input after the given answers, so a read past them does
            // not wait forever.
            process.StandardInput.Close();
            // The stand-ins share this output, so reading it to its end also waits for them.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        // In the order Program.cs reads them: an MSI entry with /I, a plain command that deletes its
        // own key, and an MSI entry with /X.
        private string[] ThreeMatches()
        {
            // The confirm test's answers y, n, Y pair with these in order. Two's command deletes
            // its own folder directly.
            return new[]
            {
                Entry("LocalMachine", Uninstall + "/{A1}", "Editor One", "MsiExec.exe /I{A1}"),
                Entry("CurrentUser", Uninstall + "/Two", "Editor Two", "rm -r " + Path.Combine(Root, "CurrentUser", Uninstall, "Two")),
                Entry("LocalMachine", Uninstall32 + "/{C3}", "Editor Three", "MsiExec.exe /X{C3}"),
            };
        }

        [Fact]
        public void WrongArgumentCountPrintsUsage()
        {
            // One argument instead of the two needed gives the version banner and usage.
            string output = Run("", "print");
            Assert.Contains("Version 1.0", output);
            Assert.Contains(Usage, output);
        }

        [Fact]
        public void UnknownModePrintsCommandNotFound()
        {
            // The exact match shows these two lines are all that is printed, each ending in "\n".
            Assert.Equal("Command not found.\n" + Usage + "\n", Run("", "list", "x"));
        }

        [Fact]
        public void PrintListsMatchesOfAllThreePlaces()
        {
            Entry("LocalMachine", Uninstall + "/One", "Big Tool", "one.exe");
            Entry("CurrentUser", Uninstall + "/Two", "toolbox", "two.exe");
            Entry("LocalMachine", Uninstall32 + "/Three", "TOOL 32", "three.exe");
            Entry("LocalMachine", Uninstall + "/Other", "Editor", "other.exe");
            // Its uninstall string contains "tool", but with no DisplayName it must not be listed.
            Entry("LocalMachine", Uninstall + "/Nameless", null, "tool.exe");
            string output = Run("", "print", "tOoL");
            // Each match prints as a blank line, its name, a blank line, its uninstall string and
            // a dashed rule.
            string pair = "\n{0}\n\n{1}\n-------------------------------------\n";
            Assert.Contains(string.Format(pair, "Big Tool", "one.exe"), output);
            Assert.Contains(string.Format(pair, "toolbox", "two.exe"), output);
            Assert.Contains(string.Format(pair, "TOOL 32", "three.exe"), output);
            Assert.DoesNotContain("other.exe", output);
            Assert.DoesNotContain("tool.exe", output);
        }

        [Fact]
        public void RemoveUninstallsEveryMatch()
        {
            string[] matches = ThreeMatches();
            string other = Entry("LocalMachine", Uninstall + "/Other", "Browser", "MsiExec.exe /X{Other}");
            // "Browser" does not contain "editor", so only the three matches are counted.
            Assert.Contains("3 uninstall(s) started.\n", Run("", "remove", "editor"));
            Assert.All(matches, key => Assert.False(Directory.Exists(key)));
            Assert.True(Directory.Exists(other));
        }

        [Fact]
        public void ConfirmUninstallsOnlyTheAnsweredYes()
        {
            string[] matches = ThreeMatches();
            string output = Run("y\nn\nY\n", "confirm", "editor");
            // Split length minus one counts occurrences: all three matches are asked about, and y
            // and Y both start an uninstall, giving 2.
            Assert.Equal(3, output.Split("Remove Editor").Length - 1);
            Assert.Equal(2, output.Split("Uninstall started.").Length - 1);
            Assert.False(Directory.Exists(matches[0]));
            Assert.True(Directory.Exists(matches[1]));
            Assert.False(Directory.Exists(matches[2]));
        }
    }
}
