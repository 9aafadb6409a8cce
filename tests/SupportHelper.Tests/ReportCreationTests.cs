/*
 * Checks report creation through the controller, with the product and internal file groups the
 * provider and the program add. It checks that a report is still made with only the three internal
 * files when the provider path cannot be loaded. It also checks how the command-line options are
 * parsed.
 */
using System.IO;
using System.Linq;
using SupportHelper.Resources;
using Vector.SupportAssistant;
using Xunit;

namespace SupportHelper.Tests
{
    public class ReportCreationTests
    {
        [Fact]
        public void StandInProviderGivesItsProductFilesAndTheInternalFiles()
        {
            SupportController controller = TestSupport.CreateReport();

            Assert.True(controller.ReportAvailable);
            Assert.Equal("Demo Product", ReportGenerator.Instance.ProductShortName);
            var productFiles = TestSupport.Files(controller, ReportFileCategory.ProductFile).Select(i => i.ReportTreeItem.Name).ToList();
            // Two product files share the name product.cfg; a saved report keeps them apart in a
            // numbered subfolder, as the report file tests show.
            Assert.Equal(2, productFiles.Count(n => n == "product.cfg"));
            Assert.Contains("trace.log", productFiles);
            Assert.Contains("ProductLog.txt", productFiles);
            var internalFiles = TestSupport.Files(controller, ReportFileCategory.InternalFile).Select(i => i.ReportTreeItem.Name).ToList();
            Assert.Contains("CustomerInfo.txt", internalFiles);
            Assert.Contains("GeneralInfo.ini", internalFiles);
            Assert.Contains("ReportFilesInfo.xml", internalFiles);
            // ParentId -1 marks a root node, so the internal files group sits at the top of the
            // tree.
            Assert.Contains(controller.ReportTreeItems, i => i.ReportTreeItem.Name == GlobalStringResources.NodeInternalFiles && i.ParentId == -1);
        }

        [Fact]
        public void ProviderThatCannotBeLoadedStillGivesTheDefaultProviderAndAReport()
        {
            string missing = Path.Combine(TestSupport.NewFolder(), "Missing.SupportProvider.dll");

            SupportController controller = TestSupport.CreateReport(missing);

            Assert.True(controller.ReportAvailable);
            Assert.Empty(TestSupport.Files(controller, ReportFileCategory.ProductFile));
            // Without a provider, no product files are added, and only the internal files
            // CustomerInfo.txt, GeneralInfo.ini and ReportFilesInfo.xml remain.
            Assert.Equal(3, TestSupport.Files(controller, ReportFileCategory.InternalFile).Count());
        }

        [Fact]
        public void CommandArgParserRules()
        {
            var parser = new CommandArgParser(new[] { "-p:Some.Provider.dll", "-r:0", "-s:1", "-l:81" });
            Assert.Equal("Some.Provider.dll", parser.SupportProvider);
            Assert.Equal(SupportReason.UserStart, parser.SupportReason);
            Assert.True(parser.SilentMode);
            Assert.Equal(81, parser.CountryCode);

            // 33 is not a value of CountryCode, so the country code becomes -1. "-s:0" turns
            // silent mode off, and without "-r" the reason falls to GeneralCaseCreation.
            parser = new CommandArgParser(new[] { "-l:33", "-s:0" });
            Assert.Equal(-1, parser.CountryCode);
            Assert.False(parser.SilentMode);
            Assert.Equal(SupportReason.GeneralCaseCreation, parser.SupportReason);

            // A bare argument ending in .vsupportrep becomes the report name; alongside "-s:1" it
            // is dropped, and other extensions are ignored.
            Assert.Equal("Saved.vsupportrep", new CommandArgParser(new[] { "Saved.vsupportrep" }).ReportName);
            Assert.Equal("", new CommandArgParser(new[] { "Saved.vsupportrep", "-s:1" }).ReportName);
            Assert.Equal("", new CommandArgParser(new[] { "Saved.zip" }).ReportName);
        }
    }
}
