using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Vector.SupportAssistant;
using Xunit;

// the program keeps its report in singletons and static folders
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SupportHelper.Tests
{
    internal static class TestSupport
    {
        internal static readonly string ProviderPath =
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Vector.CANalyzer.SupportProvider.dll");

        /// <summary>
        /// Loads the provider and creates the report as SupportAssistantLauncher does (silent, so that
        /// zipping runs on the calling thread).
        /// </summary>
        internal static SupportController CreateReport(string provider = null, int forcedCountryCode = -1)
        {
            provider = provider ?? ProviderPath;
            DateTime supportTime = DateTime.Now;
            SupportProviderWrapper wrapper = ReportGenerator.Instance.LoadSupportProvider(provider);
            wrapper.Initialize(new string[0], SupportReason.ManualStart, supportTime, forcedCountryCode);
            return new SupportController(wrapper.CountryCode, provider, SupportReason.ManualStart, supportTime, true);
        }

        internal static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "SupportHelperTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        internal static string NewFile(string name, string content)
        {
            string file = Path.Combine(NewFolder(), name);
            File.WriteAllText(file, content);
            return file;
        }

        internal static IEnumerable<CategorizedReportTreeItem> Files(SupportController controller, ReportFileCategory category)
        {
            return controller.ReportTreeItems.Where(i => i.Category == category && i.ReportTreeItem is ReportFileItem);
        }

        /// <summary>
        /// Runs the action; each modal window it opens is handed to the next handler, which closes it.
        /// A window that no handler takes is closed, so that the test fails rather than waits.
        /// </summary>
        internal static void WithDialogs(Action action, params Action<Form>[] handlers)
        {
            var pending = new Queue<Action<Form>>(handlers);
            var handled = new HashSet<Form>();
            var shown = new List<string>();
            using (var timer = new Timer { Interval = 200 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (form.Visible && form.Modal && handled.Add(form))
                        {
                            shown.Add(form.GetType().Name);
                            try
                            {
                                pending.Dequeue()(form);
                            }
                            catch (Exception)
                            {
                                shown.Add("(not handled)");
                                form.Close();
                            }
                        }
                    }
                };
                timer.Start();
                action();
            }
            Assert.True(pending.Count == 0 && shown.Count == handlers.Length && !shown.Contains("(not handled)"),
                "dialogs handled: " + string.Join(", ", shown));
        }
    }
}
