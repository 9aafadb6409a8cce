/*
 * Drives the real support window and the assertion dialog end to end. Reports are built through
 * TestSupport.CreateReport, and the controls are poked through protected Control handlers reached
 * by reflection. A timer closes any modal window, so no dialog can block a test. Tests also change
 * process-wide state, namely PATH and the UI culture, and restore it in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Nodes;
using SupportHelper.Resources;
using Vector.SupportAssistant;
using Xunit;

namespace SupportHelper.Tests
{
    public class WindowTests
    {
        /// <summary>
        /// Reads the display name through the node's bound presenter; each test compares nodes by
        /// this name.
        /// </summary>
        private static string NameOf(SupportHelperTreelist tree, TreeListNode node)
        {
            return ((SupportItemPresenter)tree.GetDataRecordByNode(node)).Name;
        }

        [Fact]
        public void MainWindowShowsTheReportAndKeepsTheUsersMarksWhenTheProviderAddsItems()
        {
            // The controller is passed by ref, so the form may replace it, and the test keeps
            // reading the variable afterwards.
            SupportController controller = TestSupport.CreateReport();
            using (var form = new SupportForm(ref controller, TestSupport.ProviderPath, SupportReason.ManualStart, DateTime.Now, false))
            {
                // Reading Handle forces the native window to be created without showing the form.
                Assert.NotEqual(IntPtr.Zero, form.Handle);
                SupportHelperTreelist tree = form.Controls.OfType<SupportHelperTreelist>().Single();
                // There are two root nodes: the product group and the internal-files group, whose
                // name comes from the current UI resources.
                Assert.Equal(new[] { "Demo Product", GlobalStringResources.NodeInternalFiles }, tree.Nodes.Select(n => NameOf(tree, n)));
                ComboBox subsidiaries = form.Controls.OfType<ComboBox>().Single();
                Assert.Equal(3, subsidiaries.Items.Count);
                Assert.Equal("Germany", subsidiaries.SelectedItem);

                TreeListNode trace = tree.Nodes[0].Nodes.Single(n => NameOf(tree, n) == "trace.log");
                tree.FocusedNode = trace;
                // OnKeyDown is protected, so reflection sends Space to the focused trace node,
                // which unchecks it.
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(tree, new object[] { new KeyEventArgs(Keys.Space) });
                Assert.False(trace.Checked);

                // The old list reference is kept, because a refresh is detected by the list being
                // replaced rather than edited.
                IList<CategorizedReportTreeItem> before = controller.ReportTreeItems;
                Stopwatch watch = Stopwatch.StartNew();
                // an earlier report's announcement may refresh the window first: wait for a refresh with the late file
                while (!(controller.ReportTreeItems != before && tree.Nodes[0].Nodes.Any(n => NameOf(tree, n) == "ProductLateInfo.txt"))
                    && watch.Elapsed < TimeSpan.FromSeconds(20))
                {
                    // DoEvents lets the queued refresh run on this thread while the loop waits up
                    // to 20 seconds.
                    Application.DoEvents();
                    Thread.Sleep(50);
                }

                // After the refresh, the user's uncheck holds on both node and item. The late file
                // joins the product group, so its mixed children leave it Indeterminate.
                Assert.NotSame(before, controller.ReportTreeItems);
                Assert.False(trace.Checked);
                Assert.False(controller.ReportTreeItems.Single(i => i.ReportTreeItem.Name == "trace.log").ReportTreeItem.Checked);
                Assert.Contains(tree.Nodes[0].Nodes, n => NameOf(tree, n) == "ProductLateInfo.txt");
                Assert.Equal(CheckState.Indeterminate, tree.Nodes[0].CheckState);
            }
        }

        [Fact]
        public void DoubleClickOnAFileRowHandsItsPathToXdgOpenAndAGroupRowNothing()
        {
            string bin = TestSupport.NewFolder(), opened = Path.Combine(bin, "opened"), path = Environment.GetEnvironmentVariable("PATH");
            // The fake xdg-open appends its first argument to the opened file, so the test can see
            // what each double-click launched.
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" >> '" + opened + "'\n");
            Process.Start("chmod", "+x \"" + Path.Combine(bin, "xdg-open") + "\"").WaitForExit();
            // Putting bin first in PATH, with ':' as the separator, makes the fake shadow any real
            // xdg-open.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            SupportController controller = TestSupport.CreateReport();
            var messages = new List<string>();
            try
            {
                using (var form = new SupportForm(ref controller, TestSupport.ProviderPath, SupportReason.ManualStart, DateTime.Now, false))
                using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
                {
                    Assert.NotEqual(IntPtr.Zero, form.Handle);
                    // Each modal window is recorded by title and closed; the list must stay empty.
                    timer.Tick += (sender, e) => Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => { messages.Add(f.Text); f.Close(); });
                    timer.Start();
                    SupportHelperTreelist tree = form.Controls.OfType<SupportHelperTreelist>().Single();
                    TreeListNode trace = tree.Nodes[0].Nodes.Single(n => NameOf(tree, n) == "trace.log");
                    // The group row is double-clicked first and the trace file second; only the
                    // second may reach the fake opener.
                    foreach (TreeListNode node in new[] { tree.Nodes[0], trace })
                    {
                        tree.FocusedNode = node;
                        // Scans from the top for the first y whose hit test lands on this node, so
                        // the event carries coordinates inside its row.
                        int y = Enumerable.Range(0, tree.Height).First(i => tree.CalcHitInfo(new Point(tree.Width / 2, i)).Node == node);
                        typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                            .Invoke(tree, new object[] { new MouseEventArgs(MouseButtons.Left, 2, tree.Width / 2, y, 0) });
                    }
                    Stopwatch watch = Stopwatch.StartNew();
                    while (!File.Exists(opened) && watch.Elapsed < TimeSpan.FromSeconds(10))
                    {
                        Thread.Sleep(50);
                    }
                    // The extra pause gives a late second write time to land before the whole file
                    // is compared.
                    Thread.Sleep(200);
                    // Exactly one line, the trace file's full path, shows that the group row
                    // launched nothing.
                    Assert.Equal(new[] { ((SupportItemPresenter)tree.GetDataRecordByNode(trace)).FileInfo.FullName }, File.ReadAllLines(opened));
                    Assert.Empty(messages);
                }
            }
            finally
            {
                // PATH is restored even if an assertion fails, because later tests share the
                // process environment.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void ReportShownInAnotherLanguageUsesTheDefaultLanguageGroupNames()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                Assert.Equal("Internal files", GlobalStringResources.NodeInternalFiles);
                // An English report is created and zipped under an en-US UI with the country code
                // forced.
                SupportController english = TestSupport.CreateReport(null, (int)CountryCode.Usa);
                string zipFile = Path.Combine(TestSupport.NewFolder(), english.ReportName);
                Assert.True(english.UpdateCustomerInfoAndCreateZipFile(zipFile));

                // That zip is then loaded under a Japanese UI and country code.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("ja-JP");
                SupportController japanese = TestSupport.CreateReport(null, (int)CountryCode.Japan);
                Assert.True(japanese.LoadReport(zipFile));

                var group = (SupportGroupItem)japanese.ReportTreeItems
                    .Single(i => i.Category == ReportFileCategory.InternalFile && i.ReportTreeItem is SupportGroupItem).ReportTreeItem;
                // The loaded group keeps its saved English name, while a presenter told to use the
                // default language shows the German one.
                Assert.True(japanese.UseDefaultLanguage);
                Assert.Equal("Internal files", group.Name);
                Assert.Equal("Interne Dateien", new SupportItemPresenter(group, japanese.UseDefaultLanguage, ReportFileCategory.InternalFile).Name);
            }
            finally
            {
                // The thread's UI culture is restored so that later resource lookups use the
                // original language.
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void AssertionDialogAnswersOkForSupportAndCancelForClose()
        {
            // Each button name maps to the result ShowDialog must return when that button is
            // clicked.
            foreach (var button in new Dictionary<string, DialogResult> { { "mBtnSupport", DialogResult.OK }, { "mBtnClose", DialogResult.Cancel } })
            {
                using (var dialog = new AssertionDialog("Demo Product", "1.0"))
                {
                    DialogResult result = DialogResult.None;
                    // WithDialogs runs ShowDialog while its timer clicks the named button on the
                    // one modal window it finds.
                    TestSupport.WithDialogs(() => result = dialog.ShowDialog(),
                        shown => shown.Controls.OfType<Button>().Single(b => b.Name == button.Key).PerformClick());
                    Assert.Equal(button.Value, result);
                }
            }
        }
    }
}
