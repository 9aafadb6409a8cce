/*
 * Helpers for the support tool: notifying the Windows shell, loading a support provider plug-in by
 * reflection, mapping localized texts back to their neutral resource text, building non-colliding
 * file and folder names, and checking write access to a folder. Provider loading runs
 * LoadSupportProvider, then IsValidSupportProviderVersion against the provider version this
 * program references, then CreateProviderWrapper to pick the wrapper for the interface that was
 * found.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using SupportHelper.Resources;

using Vector.SupportAssistant;

namespace SupportHelper
{
  static class Util
  {
    [DllImport("Shell32.dll")]
    private static extern int SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);

    internal static void RefreshDesktopFolder()
    {
      // SHCNE_ASSOCCHANGED with SHCNF_FLUSH tells the shell that file associations changed and
      // waits until it has handled the notice, so icons are redrawn.
      const int cSHCNE_ASSOCCHANGED = 0x08000000;
      const Int32 cSHCNF_IDLIST = 0x0000;
      const Int32 cSHCNF_FLUSH = 0x1000;
      SHChangeNotify(cSHCNE_ASSOCCHANGED, cSHCNF_IDLIST | cSHCNF_FLUSH, IntPtr.Zero, IntPtr.Zero);
    }

    /// <summary>
    /// Loads the assembly from the given path and takes the first exported non-abstract type that
    /// implements the interface. With an empty interfaceName, ISupportProvider2 is tried before
    /// ISupportProvider. The interface's assembly version must exactly match the referenced
    /// provider version. Returns null if nothing matches, if interfaceName names neither known
    /// interface, or on any load error.
    /// </summary>
    internal static SupportProviderWrapper LoadSupportProvider(string fileName, string interfaceName)
    {
      SupportProviderWrapper wrapper = null;
      try
      {
        Assembly assemblyDll = Assembly.LoadFrom(fileName);
        if (assemblyDll != null)
        {
          Type[] types = assemblyDll.GetExportedTypes();
          Type loadedItfType;
          foreach (Type type in types)
          {
            if (interfaceName == "")
            {
              // version 2.0
              loadedItfType = type.GetInterface("Vector.SupportAssistant.ISupportProvider2");
              if (loadedItfType == null)
              {
                // version 1.1
                loadedItfType = type.GetInterface("Vector.SupportAssistant.ISupportProvider");
              }
            }
            else
            {
              loadedItfType = type.GetInterface(interfaceName);
            }
            if (!type.IsAbstract && loadedItfType != null && IsValidSupportProviderVersion(loadedItfType))
            {
              wrapper = CreateProviderWrapper(type, loadedItfType);
              break;
            }
          }
        }
      }
      catch (Exception)
      {
      }
      return wrapper;
    }

    public static string GetDefaultString(string value)
    {
      try
      {
        // Reverse lookup: finds the first resource of the current UI culture, parent cultures
        // included, whose text equals value, then returns that key's invariant-culture text. Text
        // with no match is returned unchanged.
        DictionaryEntry entry =
            GlobalStringResources.ResourceManager.GetResourceSet(Thread.CurrentThread.CurrentUICulture, true, true)
                                 .OfType<DictionaryEntry>()
                                 .FirstOrDefault(dictionaryEntry => dictionaryEntry.Value.ToString() == value);
        // DictionaryEntry is a struct, so when nothing matches FirstOrDefault yields a default
        // entry with a null Key.
        if (entry.Key != null)
        {
          return GlobalStringResources.ResourceManager.GetString(entry.Key.ToString(), CultureInfo.InvariantCulture);
        }
        return value;
      }
      catch (Exception)
      {
        return value;
      }
    }
    /// <summary>
    /// A counter always goes in before the extension, starting at 1, even when fileName itself is
    /// free. C:\x\a.txt gives C:\x\a (1).txt, or a (2).txt if that already exists. Returns an empty
    /// string on failure, for example for a null name.
    /// </summary>
    internal static string GetUniqueName(string fileName)
    {
      int count = 1;
      string result = "";
      try
      {
        string extension = Path.GetExtension(fileName);
        string act = fileName.Substring(0, fileName.Length - extension.Length);
        result = act + " (" + count.ToString() + ")" + extension;
        while (System.IO.File.Exists(result))
        {
          ++count;
          result = act + " (" + count.ToString() + ")" + extension;
        }
      }
      catch (Exception)
      {
      }
      return result;
    }

    /// <summary>
    /// Same scheme for folders, counting up from D (1). Only existing folders are checked, and
    /// there is no exception guard.
    /// </summary>
    internal static string GetUniqueDirectoryName(string dirName)
    {
      int count = 1;
      string result = dirName + " (" + count.ToString() + ")";
      while (System.IO.Directory.Exists(result))
      {
        ++count;
        result = dirName + " (" + count.ToString() + ")";
      }
      return result;
    }

    /// <summary>
    /// Tracks the relative names already used in one collection. A first use returns an empty
    /// string; otherwise the result is the number of the subfolder that makes the name unique. With
    /// a.txt already listed, a second a.txt records 1\a.txt and returns 1. Returns null on an
    /// exception.
    /// </summary>
    internal static string GetUniquePathForFileName(string fileName, ref List<string> uniqueFileNameList)
    {
      try
      {
        string path = fileName;
        int count = 0;
        while (uniqueFileNameList.Contains(path))
        {
          ++count;
          path = Path.Combine(count.ToString(), fileName);
        }
        uniqueFileNameList.Add(path);
        if (count == 0)
        {
          return "";
        }
        return count.ToString();
      }
      catch (Exception)
      {
        return null;
      }
    }

    /// <summary>
    /// True only for an existing folder that has an access rule, explicit or inherited, with a
    /// Write right naming an account or group the current user belongs to. Any error, or a missing
    /// folder, gives false.
    /// </summary>
    internal static bool DirectoryHasPermission(string folder)
    {
      bool result = false;
      try
      {
        if (!string.IsNullOrEmpty(folder) && System.IO.Directory.Exists(folder))
        {
          DirectorySecurity dSecurity = System.IO.Directory.GetAccessControl(folder);
          AuthorizationRuleCollection acl = dSecurity.GetAccessRules(true, true, typeof(NTAccount));
          WindowsIdentity currentUser = WindowsIdentity.GetCurrent();
          WindowsPrincipal principal = new WindowsPrincipal(currentUser);
          foreach (AuthorizationRule rule in acl)
          {
            FileSystemAccessRule fsAccessRule = rule as FileSystemAccessRule;
            if (fsAccessRule != null)
            {
              if ((fsAccessRule.FileSystemRights & FileSystemRights.Write) > 0)
              {
                NTAccount ntAccount = rule.IdentityReference as NTAccount;
                if (ntAccount != null)
                {
                  if (principal.IsInRole(ntAccount.Value))
                  {
                    result = true;
                    break;
                  }
                }
              }
            }
          }
        }
      }
      catch
      {
      }
      return result;
    }

    #region private function
    private static SupportProviderWrapper CreateProviderWrapper(Type type, Type loadedItfType)
    {
      SupportProviderWrapper wrapper = null;
      // The comparison is by exact type, so only the two known interfaces produce a wrapper.
      if (loadedItfType == typeof(ISupportProvider2))
      {
        ISupportProvider2 provider2 = Activator.CreateInstance(type) as ISupportProvider2;
        wrapper = new SupportProviderWrapper_2_0(provider2);
      }
      else if (loadedItfType == typeof(ISupportProvider))
      {
        ISupportProvider provider = Activator.CreateInstance(type) as ISupportProvider;
        wrapper = new SupportProviderWrapper_1_1(provider);
      }
      return wrapper;
    }

    private static bool IsValidSupportProviderVersion(Type loadedItfType)
    {
      if (loadedItfType == null)
      {
        return false;
      }
      Version expected = GetExpectedSupportProviderVersion();
      Version loaded = loadedItfType.Assembly.GetName().Version;
      // An exact match is required, so a provider built against any other version of the interface
      // assembly is rejected.
      return expected.CompareTo(loaded) == 0;
    }

    private static Version GetExpectedSupportProviderVersion()
    {
      Assembly execAssembly = Assembly.GetExecutingAssembly();
      foreach (AssemblyName asmName in execAssembly.GetReferencedAssemblies())
      {
        if (String.Compare(asmName.Name, "Vector.SupportProvider", true) == 0)
        {
          return asmName.Version;
        }
      }
      // If the reference is absent, an empty Version of 0.0 is returned.
      return new Version();
    }
    #endregion private function
  }
}
