/*
 * Builds report archive names and writes and reads password-protected report archives with the
 * Ionic DotNetZip library. TryZipFile stores the code page it used for entry names as the first
 * line of the archive comment. TryUnzipFile reads that line back and opens the archive a second
 * time with the matching encoding, so that names written with a non-UTF-8 code page come back
 * intact. The password is first tried as the built-in default and then asked from the user in a
 * loop. Entries that would resolve outside the target folder are skipped during extraction.
 */
namespace SupportHelper
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.IO;
    using System.Text;

    using Vector.SupportAssistant;
    using Resources;

    public enum CopyResult
    {
        OK = 0,
        PathLengthError = 1,
        Failed = 2
    }

    /// <summary>
    /// Decides where TryZipFile puts a file: internal files at the archive root, customer and
    /// product files in their own subfolders, and None at the root with no duplicate handling.
    /// </summary>
    public enum ReportFileCategory
    {
        None = 0,
        CustomerFile = 1,
        ProductFile = 2,
        InternalFile = 3
    }

    internal enum SendResult
    {
        Success = 0,
        CancelByUser = 1,
        Error = 2
    }

    internal static class ZIPWrapper
    {
        private const string cDefaultPW = "DEFAULT_ARCHIVE_PASSWORD";
        private const string cSupportInfoFileWithoutExt = "SupportInfo";
        /// <summary>
        /// Caps the product part of the archive name before the timestamp and extension are
        /// appended.
        /// </summary>
        private const int cMaxNameLength = 21;
        internal static string BuildZipName(string productShortName, DateTime dateTime)
        {
            // Spaces and every character invalid in a file name or path are replaced by
            // underscores, so the result can be used as a single file name.
            productShortName = productShortName.Replace(' ', '_');

            char[] invalidFileChars = Path.GetInvalidFileNameChars();
            char[] invalidPathChars = Path.GetInvalidPathChars();

            if (productShortName.IndexOfAny(invalidFileChars) >= 0)
            {
                foreach (char ch in invalidFileChars)
                {
                    productShortName = productShortName.Replace(ch, '_');
                }
            }

            if (productShortName.IndexOfAny(invalidPathChars) >= 0)
            {
                foreach (char ch in invalidPathChars)
                {
                    productShortName = productShortName.Replace(ch, '_');
                }
            }

            if (productShortName.Length > cMaxNameLength)
            {
                // A name longer than 21 characters keeps only its first 21, e.g. a 30-character
                // product name loses its last 9.
                productShortName = productShortName.Substring(0, cMaxNameLength);
            }

            // The timestamp is year.month.day_hour.minute, with month, day, hour and minute padded
            // to two digits, so month 3 becomes "03" and minute 7 becomes "07".
            return productShortName + "_" + dateTime.Year.ToString() + "." + dateTime.Month.ToString("00") + "." + dateTime.Day.ToString("00") + "_" + dateTime.Hour.ToString("00") + "." + dateTime.Minute.ToString("00") + Resources.GlobalStringResources.ReportFileExtension;
        }
        
        /// <summary>
        /// Returns true only if Save completes and the archive file then exists; any exception is
        /// swallowed and yields false.
        /// </summary>
        internal static bool TryZipFile(string zipfile, IList<CategorizedReportTreeItem> items, 
                                        string password, int currentCodePageUsed, string comment)
        {
            try
            {
                using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(Encoding.UTF8))
                {
                    // A nonzero currentCodePageUsed, such as the one TryUnzipFile read from an
                    // opened report, overrides the system default.
                    int codePage = Encoding.Default.WindowsCodePage;
                    if (currentCodePageUsed != 0)
                    {
                        codePage = currentCodePageUsed;
                    }
                    var encoding = Encoding.GetEncoding(codePage);

                    // The code page goes on the first line of the comment because TryUnzipFile
                    // parses everything before the first newline as an integer; e.g. 1252 plus a
                    // newline plus the user comment.
                    zip.Comment = codePage + System.Environment.NewLine + comment;
                    zip.AlternateEncoding = encoding;
                    zip.AlternateEncodingUsage = Ionic.Zip.ZipOption.Always;

                    zip.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
                    zip.Password = password;

                    foreach (CategorizedReportTreeItem item in items)
                    {
                        ReportFileItem reportItem = item.ReportTreeItem as ReportFileItem;

                        // Unchecked items, items that are not ReportFileItem, and files that no
                        // longer exist on disk are left out.
                        if ((reportItem != null) && reportItem.Checked &&
                            (reportItem.FileInfo != null) && File.Exists(reportItem.FileInfo.FullName))
                        {
                            // the zip file can exactly same content as before, and same entry relative path can be 
                            // added only once even if they are different files. so deal with the some edge case 
                       
                            string entryName = "";
                            string zipFolder = "";
                            ReportExtFileItem extFileItem = item.ReportTreeItem as ReportExtFileItem;

                            switch (item.Category)
                            {
                                case ReportFileCategory.InternalFile:
                                    {
                                        entryName = reportItem.Name;
                                        break;
                                    }
                                case ReportFileCategory.CustomerFile:
                                    {
                                        if (extFileItem != null)
                                        {
                                            zipFolder = Path.Combine(DirectoryAndFiles.CustomerFilesSubFolderName, extFileItem.UniquePath);
                                        }
                                        else
                                        {
                                            zipFolder = DirectoryAndFiles.CustomerFilesSubFolderName;
                                        }
                                        entryName = Path.Combine(zipFolder, reportItem.Name);

                                        // The same relative entry can be added only once, so on a
                                        // clash the file moves to a numbered subfolder found by
                                        // GetUniqueFolderToZip.
                                        if (zip.ContainsEntry(entryName))
                                        {
                                            zipFolder = GetUniqueFolderToZip(reportItem.Name, DirectoryAndFiles.CustomerFilesSubFolderName, zip);
                                            entryName = Path.Combine(zipFolder, reportItem.Name);
                                        }
                                        break;
                                    }
                                case ReportFileCategory.ProductFile:
                                    {
                                        if (extFileItem != null)
                                        {
                                            zipFolder = Path.Combine(DirectoryAndFiles.ProductFilesSubFolderName, extFileItem.UniquePath);
                                        }
                                        else
                                        {
                                            zipFolder = DirectoryAndFiles.ProductFilesSubFolderName;
                                        }
                                        entryName = Path.Combine(zipFolder, reportItem.Name);

                                        if (zip.ContainsEntry(entryName))
                                        {
                                            zipFolder = GetUniqueFolderToZip(reportItem.Name, DirectoryAndFiles.ProductFilesSubFolderName, zip);
                                            entryName = Path.Combine(zipFolder, reportItem.Name);
                                        }
                                        break;
                                    }
                            }

                            // Internal files get no renaming, so a second internal file with the
                            // same name is skipped here rather than added.
                            if (!zip.ContainsEntry(entryName))
                            {
                                // AddFile places the file under zipFolder, and an empty zipFolder
                                // puts it at the archive root.
                                zip.AddFile(reportItem.FileInfo.FullName, zipFolder);
                            }
                        }
                    }

                    zip.Save(zipfile);
                    return File.Exists(zipfile);
                }
            }
            catch(Exception)
            {
            }
            return false;
        }

        internal static bool TryUnzipFile(string zipfile, string targetPath, out int currentCodePageUsed)
        {
            currentCodePageUsed = 0;

            try
            {
                // The default password is tried first without asking. When it fails, the dialog
                // opens with an empty field, and an error appears only from the second failed
                // check onward. Example: the default fails, the user types a wrong password, a
                // message appears, the dialog reopens, and Cancel returns false.
                string password = cDefaultPW;
                bool firstTry = true;

                while (!CheckZipPassword(zipfile, password))
                {
                    if (!firstTry)
                    {
                        string msg = string.Format(Resources.GlobalStringResources.WrongPassword, zipfile);
                        ErrorMessage.ShowErrorMessage(msg);
                    }

                    firstTry = false;
                    if (password == cDefaultPW)
                    {
                        password = "";
                    }
                    if (!AskUserForPassword(ref password))
                    {
                        return false;
                    }
                }

                
                try 
	            {
                    Cursor.Current = Cursors.WaitCursor;

                    Ionic.Zip.ReadOptions options = new Ionic.Zip.ReadOptions();
                    options.Encoding = Encoding.UTF8;

                    // This first read only finds the code page in the comment; the archive is then
                    // reopened with that encoding, because ReadOptions are applied only when
                    // reading.
                    using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(zipfile, options))
                    {
                        if (zip.Comment != null)
                        {
                            string str = zip.Comment;
                            int idx = str.IndexOf(Environment.NewLine);
                            if(idx >= 0)
                            {
                                str = str.Substring(0, idx);
                            }
                            int codePage;
                            if (!int.TryParse(str, out codePage))
                            {
                               // A comment whose first line is not a number falls back to the
                               // system code page, and that value is still reported through
                               // currentCodePageUsed.
                               codePage = Encoding.Default.WindowsCodePage;
                            }

                            options.Encoding = Encoding.GetEncoding(codePage);
                            currentCodePageUsed = codePage;
                        }
                        else
                        {
                            // Without a comment, names are decoded as IBM437, and
                            // currentCodePageUsed stays 0.
                            options.Encoding = Encoding.GetEncoding("IBM437");
                        }
                    }

                    using(Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(zipfile, options))
                    {
                        zip.Password = password;

                        // Here, we want to extract all the files, possibly overwriting existing files.
                        foreach (Ionic.Zip.ZipEntry e in zip.Entries)
                        {
                            // Entries whose names resolve outside targetPath, such as ones using
                            // "..", are skipped instead of extracted.
                            if (!IsEntryInsideFolder(targetPath, e.FileName))
                            {
                                continue;
                            }
                            e.Extract(targetPath, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                        }
                    }

                    Cursor.Current = Cursors.Default;
                    return true;
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
            catch (Exception)
            {
                // Any failure while checking the password, reading or extracting ends here, shows
                // the unzip error and returns false.
                Cursor.Current = Cursors.Default;
                ErrorMessage.ShowErrorMessage(string.Format(Resources.GlobalStringResources.UnzipError, zipfile));
            }
            return false;
        }

        internal static string DefaultPassword
        {
            get { return cDefaultPW; }
        }

        private static string GetZipFolderForProductFile(FileInfo productFile)
        {
            string folder = string.Empty;
            try
            {
                string pathRoot = Path.GetPathRoot(productFile.FullName);
                if (string.IsNullOrEmpty(pathRoot))
                {
                    folder = productFile.DirectoryName;
                }
                else
                {
                    folder = productFile.DirectoryName.Substring(pathRoot.Length);
                }
            }
            catch (Exception)
            {
            }
            return folder;
        }

        /// <summary>
        /// Example: baseFolder "C:\out" becomes "C:\out\"; entry "..\x.txt" resolves to "C:\x.txt",
        /// which does not start with the root, so false is returned. The trailing separator stops
        /// "C:\outside\a" from passing as inside "C:\out". Comparison ignores case, and an empty
        /// baseFolder means the current directory.
        /// </summary>
        private static bool IsEntryInsideFolder(string baseFolder, string entryName)
        {
            try
            {
                string root = string.IsNullOrEmpty(baseFolder) ? Directory.GetCurrentDirectory() : Path.GetFullPath(baseFolder);
                root = root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(Path.Combine(root, entryName));
                return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        // a wrong password passes the archive's one-byte check now and then and fails only when the entry is read
        internal static bool CheckZipPassword(string zipfile, string password)
        {
            try
            {
                return Ionic.Zip.ZipFile.CheckZipPassword(zipfile, password);
            }
            catch (Ionic.Zlib.ZlibException)
            {
                return false;
            }
            catch (Ionic.Zip.BadCrcException)
            {
                return false;
            }
        }

        /// <summary>
        /// The dialog opens filled with the current password, and the ref value changes only when
        /// the user confirms with OK.
        /// </summary>
        private static bool AskUserForPassword(ref string password)
        {
            using (PasswordDialog dlg = new PasswordDialog())
            {
                dlg.Password = password;

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    password = dlg.Password;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts up from 1 under the base subfolder, not under any UniquePath folder, and returns
        /// the first numbered folder that has no entry for the file name, e.g. "1", then "2" if "1"
        /// is taken.
        /// </summary>
        private static string GetUniqueFolderToZip(string filename, string zipDir, Ionic.Zip.ZipFile zip)
        {
            int cnt = 1;
            string zipFolder = Path.Combine(zipDir, cnt.ToString());
            while(zip.ContainsEntry(Path.Combine(zipFolder, filename)))
            {
               ++cnt;
               zipFolder = Path.Combine(zipDir, cnt.ToString());
            }
            return zipFolder;
        }
    }
}
