/*
 * Runs the built program and its mail helper as separate processes to check their behaviour from
 * the outside. A silent run writes a password-protected report, including the provider's late
 * file, to a desktop folder taken from an environment variable. A run without a display exits with
 * an error that names DISPLAY. Sending a report needs a registered mail client under a machine
 * registry key. The mail test copies that key tree first, deletes it, registers the helper
 * in-process, and in its finally block deletes the key again and rebuilds the copy. Main lets the
 * test assembly itself run as a process that calls SendMail.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace SupportHelper.Tests
{
    public class LauncherAndMailTests
    {
        /// <summary>
        /// Machine registry key whose presence the mail test toggles: IsEMailClientInstalled is
        /// false right after the key is deleted and true after the helper registers itself.
        /// </summary>
        private const string cMailClientsKey = @"SOFTWARE\Clients\Mail";

        [Fact]
        public void SilentModeWritesTheReportWithTheLateFileToTheDesktopFolder()
        {
            string desktop = TestSupport.NewFolder();
            // "-s:1" turns silent mode on, as the parser test confirms, so no window is needed.
            // UseShellExecute must be false, or the environment variables set below are not
            // applied to the child.
            var start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SupportHelper.exe"),
                "-p:Vector.CANalyzer.SupportProvider.dll -s:1") { UseShellExecute = false };
            // Points the desktop at a fresh, empty folder, so the Single() below fails if no
            // report or more than one report appears there.
            start.EnvironmentVariables["XDG_DESKTOP_DIR"] = desktop;
            using (Process process = Process.Start(start))
            {
                // The 60 s limit turns a hanging program into a failed test instead of a blocked
                // test run.
                Assert.True(process.WaitForExit(60000));
            }

            string report = Directory.GetFiles(desktop, "*.vsupportrep").Single();
            string folder = TestSupport.NewFolder();
            int codePage;
            // No dialog handler is installed here, so the archive must open with the default
            // password, which CustomerInfo.txt also states.
            Assert.True(ZIPWrapper.TryUnzipFile(report, folder, out codePage));
            Assert.True(File.Exists(Path.Combine(folder, "ProductFiles", "ProductLateInfo.txt")));
            string customerInfo = File.ReadAllText(Path.Combine(folder, "CustomerInfo.txt"));
            Assert.Contains("The default password has been used.", customerInfo);
            Assert.Contains("automatically created", customerInfo);
        }

        [Fact]
        public void ProgramThatCannotOpenItsWindowEndsWithAnErrorCodeAndTellsWhy()
        {
            // Standard error is redirected so the reason for the failure can be read back.
            var start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SupportHelper.exe"),
                "-p:Vector.CANalyzer.SupportProvider.dll") { UseShellExecute = false, RedirectStandardError = true };
            // Without DISPLAY the program cannot open its window, which is the failure under test.
            start.EnvironmentVariables.Remove("DISPLAY");
            using (Process process = Process.Start(start))
            {
                // Reading the redirected stream to its end before waiting avoids a deadlock if the
                // child fills the pipe buffer while the test waits for it to exit.
                string error = process.StandardError.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                Assert.NotEqual(0, process.ExitCode);
                Assert.Contains("DISPLAY", error);
            }
        }

        [Fact]
        public void SendingNeedsAMailClientAndHandsTheReportToTheRegisteredOne()
        {
            string outbox = TestSupport.NewFolder();
            // Child processes started later inherit this variable, so the helper they run writes
            // its .eml files into this folder.
            Environment.SetEnvironmentVariable("MAPI_STARTER_OUTBOX", outbox);
            // Save returns null when the key is absent, which tells the finally block not to
            // recreate it.
            SavedKey saved = Save(Registry.LocalMachine.OpenSubKey(cMailClientsKey));
            try
            {
                // With throwOnMissingSubKey false, the call also works when no mail client was
                // registered to begin with.
                Registry.LocalMachine.DeleteSubKeyTree(cMailClientsKey, false);
                Assert.False(MapiStarter.IsEMailClientInstalled);
                SupportController controller = TestSupport.CreateReport();
                // With no client registered, SendReport shows a dialog, which the handler closes;
                // nothing may reach the outbox.
                TestSupport.WithDialogs(() => controller.SendReport("", IntPtr.Zero), dialog => dialog.Close());
                Assert.Empty(Directory.GetFiles(outbox));

                // the stand-in's own registration, run in this process so that its registry view is ours
                Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MapiStarter32.exe"))
                    .EntryPoint.Invoke(null, new object[] { new[] { "--register" } });
                Assert.True(MapiStarter.IsEMailClientInstalled);
                string report = TestSupport.NewFile(controller.ReportName, "report");
                // this process runs from the test host's folder, where the helper is missing
                Assert.False(File.Exists(Path.Combine(System.Windows.Forms.Application.StartupPath, "MapiStarter32.exe")));
                // Because the helper is not beside this process's startup exe, the in-process call
                // ends in Error and writes no mail.
                Assert.Equal(SendResult.Error, MapiStarter.SendMail(IntPtr.Zero, report, "The default password has been used.", ""));
                Assert.Empty(Directory.GetFiles(outbox));
                // Starts this test assembly as an exe. Its Main passes the quoted report path to
                // SendMail, and the exit code carries the SendResult cast to int.
                var start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SupportHelper.Tests.exe"),
                    "\"" + report + "\"") { UseShellExecute = false };
                using (Process process = Process.Start(start))
                {
                    Assert.True(process.WaitForExit(60000));
                    Assert.Equal((int)SendResult.Success, process.ExitCode);
                }

                string mail = File.ReadAllText(Directory.GetFiles(outbox, "*.eml").Single());
                Assert.Contains(controller.ReportName, mail);
                Assert.Contains(Resources.GlobalStringResources.SupportEmail, mail);
            }
            finally
            {
                // Runs even when an assertion fails. The key is deleted again because the
                // registration may have created it; the old tree is rebuilt only if one existed.
                Environment.SetEnvironmentVariable("MAPI_STARTER_OUTBOX", null);
                Registry.LocalMachine.DeleteSubKeyTree(cMailClientsKey, false);
                if (saved != null)
                {
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(cMailClientsKey))
                    {
                        Restore(key, saved);
                    }
                }
            }
        }

        /// <summary>
        /// Hands a report to the mail helper as the program does, in a process started from the
        /// program's folder (MapiStarter looks for the helper beside the running exe).
        /// </summary>
        public static int Main(string[] args)
        {
            // args[0] is the report path. The cast lets the parent compare the exit code against
            // SendResult.Success.
            return (int)MapiStarter.SendMail(IntPtr.Zero, args[0], "The default password has been used.", "");
        }

        /// <summary>
        /// In-memory copy of a registry key tree: its values by name, and each subkey copied
        /// recursively.
        /// </summary>
        private class SavedKey
        {
            internal Dictionary<string, object> Values = new Dictionary<string, object>();
            internal Dictionary<string, SavedKey> SubKeys = new Dictionary<string, SavedKey>();
        }

        /// <summary>
        /// Takes ownership of the key and disposes it. Each subkey opened here is disposed by its
        /// own recursive call, so no handle stays open after the copy.
        /// </summary>
        private static SavedKey Save(RegistryKey key)
        {
            if (key == null)
            {
                return null;
            }
            var saved = new SavedKey();
            using (key)
            {
                foreach (string name in key.GetValueNames())
                {
                    saved.Values[name] = key.GetValue(name);
                }
                foreach (string name in key.GetSubKeyNames())
                {
                    saved.SubKeys[name] = Save(key.OpenSubKey(name));
                }
            }
            return saved;
        }

        /// <summary>
        /// Writes the saved values first, then creates each subkey and recurses into it.
        /// CreateSubKey also opens a subkey that already exists, so the copy merges into whatever
        /// is present.
        /// </summary>
        private static void Restore(RegistryKey key, SavedKey saved)
        {
            foreach (KeyValuePair<string, object> value in saved.Values)
            {
                key.SetValue(value.Key, value.Value);
            }
            foreach (KeyValuePair<string, SavedKey> subKey in saved.SubKeys)
            {
                using (RegistryKey created = key.CreateSubKey(subKey.Key))
                {
                    Restore(created, subKey.Value);
                }
            }
        }
    }
}
