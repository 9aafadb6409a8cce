/*
 * Exercises saving, copying and reopening reports through the controller, the zip helper and the
 * shared ReportGenerator.Instance. The program's modal dialogs are answered by scripted handlers,
 * given in the order the dialogs are expected to appear. ZipLegacyReport packs a hand-made folder
 * into an older-format archive with the default password. Unpack and RelativeFiles read an archive
 * back as slash-separated relative paths. RefusingProvider is a loadable provider that accepts
 * every call except opening a report. Because the generator is a singleton, several tests read
 * their results from it after a CreateReport or LoadReport call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ionic.Zip;
using Vector.SupportAssistant;
using Xunit;

namespace SupportHelper.Tests
{
    /// <summary>
    /// A product's provider that cannot open any report.
    /// </summary>
    public class RefusingProvider : ISupportProvider, ISupportProvider2
    {
        /// <summary>
        /// Set by Dispose. Once it is set, OpenSupportReport throws instead of refusing, so any
        /// call through a provider the program has already disposed makes the test fail.
        /// </summary>
        private bool mDisposed;
        public int CountryCode { get { return 1; } }
        public string ProductInfo { get { return "-"; } }
        public string ProductDetails { get { return "-"; } }
        public string ProductShortName { get { return "Refusing"; } }
        public IList<ReportTreeItem> SupportTreeItems { get; } = new List<ReportTreeItem>();
        public IList<ReportTreeItem> InternalSupportTreeItems { get; } = new List<ReportTreeItem>();
        /// <summary>
        /// Empty accessors: handlers are dropped and the event is never raised.
        /// </summary>
        public event EventHandler SupportTreeItemsAdded { add { } remove { } }
        public bool GetSpecificSubsidiaries(ref IDictionary<string, string> subsidiaries, ref string defaultSubsidiary) { return false; }
        public bool PreShowSupportForm(string[] args, SupportReason reason, DateTime supportTime) { return true; }
        public bool CreateSupportReport(string supportDir, SupportReason reason, DateTime supportTime) { return true; }
        /// <summary>
        /// Refuses every report, which is the case the legacy-report test relies on.
        /// </summary>
        public bool OpenSupportReport(string supportDir, SupportReason reason, DateTime supportTime)
        {
            if (mDisposed)
            {
                throw new ObjectDisposedException(nameof(RefusingProvider));
            }
            return false;
        }
        public void Dispose() { mDisposed = true; }
    }

    public class ReportFileTests
    {
        /// <summary>
        /// The .vsupportrep extension makes the program treat the archive as a report. The folder's
        /// contents go in under the default password, the way older reports were packed.
        /// </summary>
        private static string ZipLegacyReport(string folder)
        {
            string legacyZip = Path.Combine(TestSupport.NewFolder(), "Legacy.vsupportrep");
            using (var zip = new ZipFile())
            {
                zip.Password = ZIPWrapper.DefaultPassword;
                zip.AddDirectory(folder);
                zip.Save(legacyZip);
            }
            return legacyZip;
        }

        /// <summary>
        /// Unpacks a report with the program's own unzip, giving the password where it asks.
        /// </summary>
        private static string Unpack(string zipFile, string password)
        {
            string folder = TestSupport.NewFolder();
            int codePage;
            bool unpacked = false;
            // With the default password the program is expected to ask nothing, so no handler is
            // given. Otherwise a single handler fills in the password dialog and confirms it.
            var dialogHandlers = password == ZIPWrapper.DefaultPassword ? new System.Action<Form>[0]
                : new System.Action<Form>[] { dialog => { ((PasswordDialog)dialog).Password = password; dialog.DialogResult = DialogResult.OK; } };
            TestSupport.WithDialogs(() => unpacked = ZIPWrapper.TryUnzipFile(zipFile, folder, out codePage), dialogHandlers);
            Assert.True(unpacked);
            return folder;
        }

        private static List<string> RelativeFiles(string folder)
        {
            // Substring(folder.Length + 1) strips the folder and its separator, and backslashes
            // become slashes. For example, with folder C:\t\a, the file C:\t\a\ProductFiles\x.txt
            // yields ProductFiles/x.txt.
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(folder.Length + 1).Replace('\\', '/')).ToList();
        }

        [Fact]
        public void SavedReportHoldsEachCategoryInItsFolderAndOpensWithThePasswordChosen()
        {
            SupportController controller = TestSupport.CreateReport();
            controller.AddCustomerFiles(new[] { TestSupport.NewFile("customer.txt", "customer data") });
            controller.ContactData = "Jane Doe";
            controller.ProblemDescription = "It stops";
            string zipFile = Path.Combine(TestSupport.NewFolder(), controller.ReportName);

            // Writes the customer texts into CustomerInfo.txt and zips every category into its own
            // folder.
            Assert.True(controller.UpdateCustomerInfoAndCreateZipFile(zipFile));

            Assert.True(ZipFile.CheckZipPassword(zipFile, ZIPWrapper.DefaultPassword));
            string folder = Unpack(zipFile, ZIPWrapper.DefaultPassword);
            List<string> names = RelativeFiles(folder);
            Assert.Contains("CustomerInfo.txt", names);
            Assert.Contains("GeneralInfo.ini", names);
            Assert.Contains("ReportFilesInfo.xml", names);
            Assert.Contains("ProductFiles/ProductLog.txt", names);
            Assert.Contains("ProductFiles/product.cfg", names);
            // The second product.cfg lands in the numbered subfolder 1, so the two files with the
            // same name do not collide.
            Assert.Contains("ProductFiles/1/product.cfg", names);
            Assert.Contains("CustomerFiles/customer.txt", names);
            string customerInfo = File.ReadAllText(Path.Combine(folder, "CustomerInfo.txt"));
            Assert.Contains("The default password has been used.", customerInfo);
            Assert.Contains("Jane Doe", customerInfo);
            Assert.Contains("It stops", customerInfo);

            // Switching to an own password must change both the archive's password and the note
            // written into CustomerInfo.txt.
            controller.UseDefaultPassword = false;
            controller.Password = "own secret";
            string ownZipFile = Path.Combine(TestSupport.NewFolder(), controller.ReportName);
            Assert.True(controller.UpdateCustomerInfoAndCreateZipFile(ownZipFile));
            Assert.False(ZIPWrapper.CheckZipPassword(ownZipFile, ZIPWrapper.DefaultPassword));
            // This time Unpack must answer the password dialog with the own password.
            string ownFolder = Unpack(ownZipFile, "own secret");
            Assert.Contains("A user-defined password has been used.", File.ReadAllText(Path.Combine(ownFolder, "CustomerInfo.txt")));
        }

        [Fact]
        public void CustomerFilesGetOneGroupAndAFileAddedTwiceStaysOnce()
        {
            SupportController controller = TestSupport.CreateReport();
            string first = TestSupport.NewFile("first.txt", "1");
            string second = TestSupport.NewFile("second.txt", "2");

            Assert.Equal(2, controller.AddCustomerFiles(new[] { first }).Count);   // group and file
            // The first file is already in the tree and is skipped, so only second.txt is returned
            // and no second group is made.
            IList<ReportTreeItem> added = controller.AddCustomerFiles(new[] { first, second });

            Assert.Equal(new[] { "second.txt" }, added.Select(i => i.Name));
            Assert.Single(controller.ReportTreeItems, i => i.Category == ReportFileCategory.CustomerFile && i.ReportTreeItem is SupportGroupItem);
            Assert.Equal(2, TestSupport.Files(controller, ReportFileCategory.CustomerFile).Count());
        }

        [Fact]
        public void SaveToFolderAndSaveSelectedFilesCopyTheFilesWhereTheProgramSays()
        {
            SupportController controller = TestSupport.CreateReport();
            string customerFile = TestSupport.NewFile("customer.txt", "customer data");
            controller.AddCustomerFiles(new[] { customerFile });
            string folder = TestSupport.NewFolder();

            // The folder is passed by ref, so the program can change it; the assertions then read
            // from the folder it reports back.
            Assert.Equal(CopyResult.OK, controller.UpdateCustomerInfoAndSaveToFolder(ref folder));

            List<string> saved = RelativeFiles(folder);
            Assert.Contains("CustomerInfo.txt", saved);
            Assert.Contains("ProductLog.txt", saved);
            Assert.Contains("CustomerFiles/customer.txt", saved);
            // The two product.cfg files land in different subfolders, just as in the zip.
            Assert.Equal(2, saved.Count(f => f.EndsWith("/product.cfg")));

            string selectedFolder = TestSupport.NewFolder();
            ReportFileItem productLog = (ReportFileItem)TestSupport.Files(controller, ReportFileCategory.ProductFile)
                .First(i => i.ReportTreeItem.Name == "ProductLog.txt").ReportTreeItem;
            controller.SelectedFiles.Add(productLog);
            // Selected files are copied by name to the top of the target folder. The customer file
            // that a full save puts under CustomerFiles is expected there without a subfolder.
            controller.SelectedFiles.Add(new ReportFileItem(new FileInfo(customerFile), true, true, true));
            Assert.True(controller.UpdateCustomerInfoAndSaveSelectedFilesToFolder(selectedFolder, controller.SelectedFiles));
            Assert.Equal(new[] { "ProductLog.txt", "customer.txt" }.OrderBy(f => f), RelativeFiles(selectedFolder).OrderBy(f => f));
        }

        [Fact]
        public void SavedReportOpensAgainWithItsFilesMarksAndTextsAfterTheOwnPasswordIsGiven()
        {
            SupportController controller = TestSupport.CreateReport();
            controller.AddCustomerFiles(new[] { TestSupport.NewFile("customer.txt", "customer data") });
            // Unchecking trace.log gives the reopened report a mark it must restore.
            TestSupport.Files(controller, ReportFileCategory.ProductFile).First(i => i.ReportTreeItem.Name == "trace.log").ReportTreeItem.Checked = false;
            controller.ContactData = "Jane Doe\nMain Street 1";
            controller.ProblemDescription = "It stops";
            controller.UseDefaultPassword = false;
            controller.Password = "own secret";
            string zipFile = Path.Combine(TestSupport.NewFolder(), controller.ReportName);
            Assert.True(controller.UpdateCustomerInfoAndCreateZipFile(zipFile));
            // A sorted snapshot of category, name and check mark for each file, compared after
            // reopening.
            var savedFiles = controller.ReportTreeItems.Where(i => i.ReportTreeItem is ReportFileItem)
                .Select(i => i.Category + " " + i.ReportTreeItem.Name + " " + i.ReportTreeItem.Checked).OrderBy(s => s).ToList();

            SupportController opened = TestSupport.CreateReport();
            bool cancelled = true;
            // Cancelling the password dialog makes LoadReport return false.
            TestSupport.WithDialogs(() => cancelled = opened.LoadReport(zipFile),
                dialog => dialog.DialogResult = DialogResult.Cancel);
            Assert.False(cancelled);

            bool loaded = false;
            var dialogs = new List<string>();
            // Three dialogs in order: the wrong password is rejected with a message box, which is
            // closed, and the dialog asks again. The correct password then loads the report, and
            // the list records the order of the dialog types.
            TestSupport.WithDialogs(() => loaded = opened.LoadReport(zipFile),
                dialog => { dialogs.Add(dialog.GetType().Name); ((PasswordDialog)dialog).Password = "wrong"; dialog.DialogResult = DialogResult.OK; },
                dialog => { dialogs.Add(dialog.GetType().Name); dialog.Close(); },
                dialog => { dialogs.Add(dialog.GetType().Name); ((PasswordDialog)dialog).Password = "own secret"; dialog.DialogResult = DialogResult.OK; });

            Assert.True(loaded);
            Assert.Equal(new[] { "PasswordDialog", "MessageBoxForm", "PasswordDialog" }, dialogs);
            // Contact data and problem description come back from CustomerInfo.txt unchanged,
            // including the line break.
            Assert.Equal("Jane Doe\nMain Street 1", opened.ContactData);
            Assert.Equal("It stops", opened.ProblemDescription);
            Assert.Equal(savedFiles, opened.ReportTreeItems.Where(i => i.ReportTreeItem is ReportFileItem)
                .Select(i => i.Category + " " + i.ReportTreeItem.Name + " " + i.ReportTreeItem.Checked).OrderBy(s => s));
        }

        [Fact]
        public void AWrongPasswordThatPassesTheArchivesFirstCheckIsAskedForAgain()
        {
            SupportController controller = TestSupport.CreateReport();
            controller.UseDefaultPassword = false;
            controller.Password = "own secret";
            string zipFile = Path.Combine(TestSupport.NewFolder(), controller.ReportName);
            Assert.True(controller.UpdateCustomerInfoAndCreateZipFile(zipFile));
            // a wrong password that the library's own check cannot answer
            string wrong = Enumerable.Range(0, 100000).Select(i => "wrong" + i).First(p =>
            {
                try
                {
                    ZipFile.CheckZipPassword(zipFile, p);
                    return false;
                }
                catch (Ionic.Zlib.ZlibException)
                {
                    return true;
                }
                catch (BadCrcException)
                {
                    return true;
                }
            });

            bool loaded = false;
            // The same script as above: the wrong password must lead to an error box and a second
            // request, not to a failed or half-unpacked load.
            TestSupport.WithDialogs(() => loaded = TestSupport.CreateReport().LoadReport(zipFile),
                dialog => { ((PasswordDialog)dialog).Password = wrong; dialog.DialogResult = DialogResult.OK; },
                dialog => dialog.Close(),
                dialog => { ((PasswordDialog)dialog).Password = "own secret"; dialog.DialogResult = DialogResult.OK; });
            Assert.True(loaded);
        }

        [Fact]
        public void LegacyReportOpensThroughTheVersion11Provider()
        {
            // Makes sure the shared generator has its default provider loaded before the legacy
            // report is opened. The legacy files are then expected under that provider's product
            // group.
            TestSupport.CreateReport();
            string legacyFolder = TestSupport.NewFolder();
            // The ini file marks the archive as a legacy report; its OS entry is checked through
            // OperationSystem below.
            File.WriteAllText(Path.Combine(legacyFolder, "VectorSupportInfo.ini"), "[System]\r\nStartInfo=1\r\nOS=Windows 7\r\n");
            File.WriteAllText(Path.Combine(legacyFolder, "measurement.log"), "legacy log");
            Directory.CreateDirectory(Path.Combine(legacyFolder, "CustomerFiles"));
            File.WriteAllText(Path.Combine(legacyFolder, "CustomerFiles", "notes.txt"), "customer notes");
            string legacyZip = ZipLegacyReport(legacyFolder);

            SupportController controller = TestSupport.CreateReport();
            Assert.True(controller.LoadReport(legacyZip));

            var productFiles = TestSupport.Files(controller, ReportFileCategory.ProductFile).Select(i => i.ReportTreeItem.Name).ToList();
            Assert.Contains("measurement.log", productFiles);
            Assert.Contains("VectorSupportInfo.ini", productFiles);
            Assert.Contains(controller.ReportTreeItems, i => i.ReportTreeItem is SupportGroupItem && i.ReportTreeItem.Name == "Demo Product");
            Assert.Equal("Windows 7", ReportGenerator.Instance.OperationSystem);
            var notes = (ReportExtFileItem)TestSupport.Files(controller, ReportFileCategory.CustomerFile).Single().ReportTreeItem;
            // A customer file from a reopened report keeps as its original path the folder it was
            // unpacked into.
            Assert.Equal(notes.FileInfo.DirectoryName, notes.OriginalPath);
        }

        [Fact]
        public void LegacyReportWhoseProviderIsMissingOrRefusesItLeavesTheCurrentReportWithItsProvider()
        {
            // the program finds a legacy report's provider where it has loaded that file before;
            // the refusing one is tried twice
            string refusing = typeof(RefusingProvider).Assembly.Location;
            // Loads the refusing provider once under the 2.0 contract, so that the program can
            // later find its file by name.
            ReportGenerator.Instance.LoadSupportProvider(refusing, "Vector.SupportAssistant.ISupportProvider2");
            SupportController controller = TestSupport.CreateReport();

            // A missing provider first, then the refusing one twice. The repeat shows the provider
            // can still refuse after a first attempt: a call on a disposed instance would throw.
            foreach (string provider in new[] { "Missing.SupportProvider.dll", Path.GetFileName(refusing), Path.GetFileName(refusing) })
            {
                string legacyFolder = TestSupport.NewFolder();
                // SupportVersion=1 marks the legacy format, and the Assembly entry names the
                // provider that should open it.
                File.WriteAllText(Path.Combine(legacyFolder, "GeneralInfo.ini"), "[System]\r\nSupportVersion=1\r\n[SupportProvider]\r\nAssembly=" + provider + "\r\n");
                Assert.False(controller.LoadReport(ZipLegacyReport(legacyFolder)));

                // Rebuilding the report must still list trace.log, so the current report and its
                // provider survived the failed load.
                controller.UpdateReport(null);
                Assert.Contains(TestSupport.Files(controller, ReportFileCategory.ProductFile), i => i.ReportTreeItem.Name == "trace.log");
            }
        }

        [Fact]
        public void ReportSavedAgainKeepsTheCountryItWasMadeFor()
        {
            // The report is made for country code 81, which must outlive opening and saving it
            // again.
            SupportController made = TestSupport.CreateReport(forcedCountryCode: 81);
            string zipFile = Path.Combine(TestSupport.NewFolder(), made.ReportName);
            Assert.True(made.UpdateCustomerInfoAndCreateZipFile(zipFile));

            SupportController opened = TestSupport.CreateReport();
            Assert.True(opened.LoadReport(zipFile));
            Assert.Equal(81, ReportGenerator.Instance.CountryCodeOfReport);
            string savedAgain = Path.Combine(TestSupport.NewFolder(), made.ReportName);
            Assert.True(opened.UpdateCustomerInfoAndCreateZipFile(savedAgain));

            Assert.True(TestSupport.CreateReport().LoadReport(savedAgain));
            Assert.Equal(81, ReportGenerator.Instance.CountryCodeOfReport);
        }

        [Fact]
        public void ReportOfANewerFormatVersionIsRefused()
        {
            string folder = TestSupport.NewFolder();
            // SupportVersion 3 is newer than the program accepts; the dialog that says so is
            // closed.
            File.WriteAllText(Path.Combine(folder, "GeneralInfo.ini"), "[System]\r\nSupportVersion=3\r\n");
            bool loaded = true;
            IList<CategorizedReportTreeItem> items;
            string error;

            TestSupport.WithDialogs(() => loaded = ReportGenerator.Instance.LoadReport(folder, out items, out error),
                dialog => dialog.Close());

            Assert.False(loaded);

            // a report of the current format whose file list was written by a newer version
            folder = TestSupport.NewFolder();
            File.WriteAllText(Path.Combine(folder, "GeneralInfo.ini"), "[System]\r\nSupportVersion=2\r\n");
            File.WriteAllText(Path.Combine(folder, "ReportFilesInfo.xml"),
                "<?xml version=\"1.0\"?>\r\n<ReportFiles supportVersion=\"2\" language=\"1\">\r\n  <Nodes />\r\n</ReportFiles>\r\n");
            error = "";
            // No dialog handler is installed here, so a modal dialog or a loop would hang. The 20
            // s wait turns that into a failure, and the error must then be the formatted
            // invalid-version text for ReportFilesInfo.xml.
            var load = System.Threading.Tasks.Task.Run(() => loaded = ReportGenerator.Instance.LoadReport(folder, out items, out error));
            Assert.True(load.Wait(20000), "loading hangs");
            Assert.False(loaded);
            Assert.Equal(string.Format(Resources.GlobalStringResources.ReportFilesInfoInvalidVersion, "ReportFilesInfo.xml"), error);
        }
    }
}
