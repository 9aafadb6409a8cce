/*
 * Holds the support tool's folder and file locations: a unique working folder under the user's
 * temp path, the report archive name inside it, the folder where finished reports are stored, and
 * the provider settings file path. Assigning a new SupportDirectory deletes the previous working
 * folder with everything in it. Most setters and methods catch all exceptions and fall back to an
 * empty string or keep the previous value.
 */
using System;
using System.Windows.Forms;
using System.IO;

using Vector.CommonUtilities;
using Vector.SupportAssistant;

namespace SupportHelper
{
  internal static class DirectoryAndFiles
  {
    const string cCustomerFilesDirectory = "CustomerFiles";
    const string cProductFilesDirectory = "ProductFiles";

    const string cSupportInfoFileName = "SupportInfo.vsupportrep";

    const string cTempDirCore = "SupportUtil";

    #region - Constants
    internal static string CustomerFilesSubFolderName
    {
      get { return cCustomerFilesDirectory; }
    }

    internal static string ProductFilesSubFolderName
    {
      get { return cProductFilesDirectory; }
    }

    static string mSupportDirectory = string.Empty;
    internal static string SupportDirectory
    {
      get { return mSupportDirectory; }
      // Switching to a different folder first removes the old working folder and its contents,
      // while assigning the same string keeps it. The comparison is ordinal and case-sensitive.
      set
      {
        try
        {
          if (!string.IsNullOrEmpty(mSupportDirectory) && !mSupportDirectory.Equals(value))
          {
            DeleteDirectory(mSupportDirectory);
          }
          mSupportDirectory = value;
        }
        catch (Exception)
        {
        }
      }
    }

    internal static string SupportProviderIniPathAndName
    {
      get
      {
        string result = "";
        try
        {
          // The path is common application data, then a fixed two-level folder, then the running
          // application's version. Each installed version therefore reads its own
          // SupportProvider.ini. If any step throws, the result is an empty string.
          result = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
          result = Path.Combine(result, "Vector", "SupportAssistant", Application.ProductVersion);
          result = Path.Combine(result, "SupportProvider.ini");
        }
        catch (Exception)
        {
        }
        return result;
      }
    }

    static string mReportStoreDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
    internal static string ReportStoreDirectory
    {
      get { return mReportStoreDirectory; }
      // Accepts either a folder or a file path. A value that is not an existing folder is reduced
      // to its parent, so C:\Reports\rep.vsupportrep and a missing C:\Reports\New both become
      // C:\Reports. A root or null value has no parent, and the previous folder is kept.
      set
      {
        try
        {
          string dir = value;
          if (!Directory.Exists(value))
          {
            dir = System.IO.Path.GetDirectoryName(value);
          }
          if (!string.IsNullOrEmpty(dir))
          {
            mReportStoreDirectory = dir;
          }
        }
        catch (Exception)
        {
        }
      }
    }

    internal static string ReportZipFileName
    {
      // With no SupportDirectory set, Path.Combine returns just the bare file name, which is
      // relative to the current directory.
      get { return Path.Combine(SupportDirectory, cSupportInfoFileName); }
    }
    #endregion - Constants

    #region - directory functions
    /// <summary>
    /// Try to create empty unique directory in user temp directory
    /// </summary>
    /// <returns> Empty string, if directory was not created or based on user temp folder </returns>
    internal static string TryCreateNewSupportDir()
    {
      string result = string.Empty;
      try
      {
        // Probes SupportUtil, SupportUtil1, SupportUtil2 and so on in the temp folder. It stops at
        // the first name used by neither a file nor a folder and creates that folder.
        string resultCore = Path.Combine(Path.GetTempPath(), cTempDirCore);

        result = resultCore;
        uint count = 0;
        while (System.IO.File.Exists(result) || System.IO.Directory.Exists(result))
        {
          ++count;
          result = resultCore + count.ToString();
        }

        System.IO.Directory.CreateDirectory(result);
      }
      catch (Exception)
      {
        // Any failure, such as an unwritable temp folder, yields an empty string instead of an
        // exception.
        result = string.Empty;
      }
      return result;
    }

    /// <summary>
    /// Deletes depth-first: subfolders are emptied and removed before this folder's files, and the
    /// folder itself goes last. A missing or empty path is ignored. The first error stops the walk
    /// silently, which can leave part of the tree behind.
    /// </summary>
    internal static void DeleteDirectory(string path)
    {
      try
      {
        if (string.IsNullOrEmpty(path) || !System.IO.Directory.Exists(path))
        {
          return;
        }
        string[] entries = System.IO.Directory.GetDirectories(path);
        foreach (string entry in entries)
        {
          DeleteDirectory(entry);
        }

        string[] files = System.IO.Directory.GetFiles(path);
        foreach (string f in files)
        {
          System.IO.FileAttributes attributes = System.IO.File.GetAttributes(f);
          if ((attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
          {
            // The XOR only runs when ReadOnly is set, so it clears just that bit; File.Delete
            // fails on read-only files.
            System.IO.File.SetAttributes(f, attributes ^ System.IO.FileAttributes.ReadOnly);
          }
          System.IO.File.Delete(f);
        }
        System.IO.Directory.Delete(path);
      }
      catch (Exception)
      {
      }
    }

    internal static string GetFullName(string fileName)
    {
      try
      {
        // Resolves the name relative to the executable's folder. An absolute fileName comes back
        // unchanged from Path.Combine.
        return Path.Combine(Application.StartupPath, fileName);
      }
      catch (Exception)
      {
        return fileName;
      }
    }

    static string mSupportAssistantIni = string.Empty;
    internal static string SupportAssistantIni
    {
      get { return mSupportAssistantIni; }
      set { mSupportAssistantIni = value; }
    }
    #endregion - directory functions
  }
}
