/*
 * Saves and restores the selection state of a support report tree as ReportFilesInfo.xml in the
 * report's working folder. ReportFilesInfo finds the file, creating an empty one when it is
 * missing, and hands writing to ReportTreeItemWriter and reading to ReportTreeItemReader. The
 * items form a flat list in which each entry names its parent by list index. The writer drops some
 * entries and renumbers the parent indices to match. The reader rebuilds the list in file order
 * and reattaches each item to a group read before it, so the writer emits Nodes ahead of the three
 * file sections.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Generic;


using Vector.SupportAssistant;

namespace SupportHelper
{
  using CategorizedItems = IList<CategorizedReportTreeItem>;

  /// <summary>
  /// A ReportFilesInfo file contains the required information for settings from a previous support report
  /// </summary>
  class ReportFilesInfo
  {
    const string cReportFilesInfoFileName = "ReportFilesInfo.xml";

    const string cHeaderNodes = "Nodes";
    const string cHeaderProductFiles = "ProductFiles";
    const string cHeaderCustomerFiles = "CustomerFiles";
    const string cHeaderInternalFiles = "InternalFiles";
    const string cHeaderCommon = "Common";

    const string cNode = "Node";
    const string cFile = "File";
    const string cCount = "Count";

    const string cSupportVersion = "SupportVersion";
    const string cLanguage = "Language";
    const int cCurrentVersion = 1;

    const string cSquaredBracketOpen = "[";
    const string cSquaredBracketClose = "]";
    const string cEqual = "=";
    const string cSeperator = ";";
    const string cQuotationMark = "\"";

    const string cCustomerFiles = "CustomerFiles";
    const string cProductFiles = "ProductFiles";

    string mFileName;
    string mSupportDir;

    /// <summary>
    /// The support folder is derived from the file path so that Read can resolve stored files
    /// relative to it.
    /// </summary>
    ReportFilesInfo(string fileName)
    {
      mFileName = fileName;
      mSupportDir = Path.GetDirectoryName(fileName);
    }

    /// <summary>
    /// An empty supportDir falls back to DirectoryAndFiles.SupportDirectory. Opening the
    /// StreamWriter with append set to false creates or truncates the file to zero bytes, so
    /// earlier content is lost. Returns null if that fails.
    /// </summary>
    internal static ReportFilesInfo Create(string supportDir = "")
    {
      ReportFilesInfo result;
      // create / open ReportFilesInfo
      StreamWriter writer = null;
      try
      {
        if (supportDir == "")
        {
          supportDir = DirectoryAndFiles.SupportDirectory;
        }
        result = new ReportFilesInfo(Path.Combine(supportDir, cReportFilesInfoFileName));
        writer = new StreamWriter(result.FullName, false);
      }
      catch (Exception)
      {
        result = null;
      }
      finally
      {
        if (writer != null)
        {
          writer.Close();
        }
      }
      return result;
    }

    /// <summary>
    /// An existing file is reused untouched; otherwise Create makes an empty one, which Read
    /// reports as false because it holds no ReportFiles element. Returns null on any exception, for
    /// example when supportDir is null.
    /// </summary>
    internal static ReportFilesInfo Open(string supportDir)
    {
      ReportFilesInfo result = null;
      try
      {
        string filePath = Path.Combine(supportDir, cReportFilesInfoFileName);
        if (File.Exists(filePath))
        {
          result = new ReportFilesInfo(filePath);
        }
        else
        {
          result = Create(supportDir);
        }
      }
      catch (Exception)
      {

      }
      return result;
    }

    internal static string FileName
    {
      get { return cReportFilesInfoFileName; }
    }

    /// <summary>
    /// A fresh writer is created for each call because its parent-index map is filled while
    /// writing.
    /// </summary>
    internal bool Write(int countryCode, CategorizedItems items)
    {
      ReportTreeItemWriter writer = new ReportTreeItemWriter();
      return writer.WriteFile(mFileName, countryCode, items);
    }

    /// <summary>
    /// Stored files are resolved under this file's folder, in the CustomerFiles or ProductFiles
    /// subfolders.
    /// </summary>
    internal bool Read(out int countryCode, out CategorizedItems items)
    {
      ReportTreeItemReader reader = new ReportTreeItemReader(mSupportDir, cCustomerFiles, cProductFiles);
      return reader.ReadFile(mFileName, out countryCode, out items);
    }

    internal string FullName
    {
      get { return mFileName; }
    }
  }

  abstract class ReportTreeItemReadWrite
  {
    /// <summary>
    /// The highest supportVersion the reader accepts, and the value the writer stamps into each
    /// file.
    /// </summary>
    internal int cCurrentVersion = 1;
  }

  class ReportTreeItemReader : ReportTreeItemReadWrite
  {
    #region attributes
    string mSupportDir;
    string mCustomerFiles;
    string mProductFiles;
    #endregion

    internal ReportTreeItemReader(string supportDir, string customerFiles, string productFiles)
    {
      mSupportDir = supportDir;
      mCustomerFiles = customerFiles;
      mProductFiles = productFiles;
    }

    /// <summary>
    /// On every failure the outputs still hold usable values: countryCode defaults to Usa and items
    /// to a list, which may contain entries read before the error. Malformed numbers or booleans
    /// throw inside the XML reader and are turned into false here.
    /// </summary>
    internal bool ReadFile(string filePath, out int countryCode, out CategorizedItems items)
    {
      bool readOK = false;
      countryCode = (int)CountryCode.Usa;
      items = new List<CategorizedReportTreeItem>();
      if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
      {
        return false;
      }
      try
      {
        using (StreamReader reader = new StreamReader(filePath))
        {
          readOK = ReadStream(ref countryCode, ref items, reader);
        }
      }
      catch (Exception)
      {
        readOK = false;
      }
      return readOK;
    }

    /// <summary>
    /// Nulling XmlResolver stops external resources from being resolved. Dropping whitespace nodes
    /// lets IsStartElement see elements directly. Top-level elements other than ReportFiles are
    /// skipped whole, and the result stays false when no ReportFiles element exists.
    /// </summary>
    bool ReadStream(ref int countryCode, ref CategorizedItems items, StreamReader reader)
    {
      bool allOk = false;
      using (XmlTextReader xmlReader = new XmlTextReader(reader))
      {
        xmlReader.Normalization = true;
        xmlReader.WhitespaceHandling = WhitespaceHandling.None;
        xmlReader.XmlResolver = null;

        xmlReader.Read();
        xmlReader.MoveToContent();
        if (!xmlReader.EOF)
        {
          while (xmlReader.IsStartElement())
          {
            if (xmlReader.IsStartElement("ReportFiles"))
            {
              allOk = ReadReportFiles(ref countryCode, ref items, xmlReader);
              if (!allOk)
              {
                return false;
              }
            }
            else
            {
              xmlReader.ReadOuterXml();
            }
          }
          if (!xmlReader.EOF)
          {
            xmlReader.ReadEndElement();
          }
        }
      }
      return allOk;
    }

    /// <summary>
    /// supportVersion is mandatory, and anything newer than cCurrentVersion is rejected; a file
    /// stamped 2 fails while the version is 1. A missing language leaves the country code at Usa.
    /// </summary>
    bool ReadReportFiles(ref int countryCode, ref CategorizedItems items, XmlTextReader reader)
    {
      if (!reader.IsStartElement("ReportFiles"))
      {
        return false;
      }

      int version = 0;
      if (reader.MoveToAttribute("supportVersion"))
      {
        version = reader.ReadContentAsInt();
      }
      else
      {
        return false;
      }

      if (version > cCurrentVersion)
      {
        return false;
      }

      countryCode = (int)CountryCode.Usa;
      if (reader.MoveToAttribute("language"))
      {
        countryCode = reader.ReadContentAsInt();
      }

      // The attribute reads left the reader on an attribute node. IsEmptyElement and the following
      // Read only make sense back on the element.
      reader.MoveToElement();
      if (reader.IsEmptyElement)
      {
        reader.Read();
        reader.MoveToContent();
        return true;
      }

      reader.Read();
      reader.MoveToContent();

      // Sections may come in any order and may repeat. Unknown child elements are skipped whole
      // with ReadOuterXml. The loop ends at the closing ReportFiles tag, which ReadEndElement then
      // consumes.
      while (true)
      {
        if (reader.IsStartElement("Nodes"))
        {
          if (!ReadNodes(ref items, reader))
          {
            return false;
          }
        }
        else if (reader.IsStartElement("ProductFiles"))
        {
          if (!ReadSpecificFiles("ProductFiles", ref items, reader))
          {
            return false;
          }
        }
        else if (reader.IsStartElement("InternalFiles"))
        {
          if (!ReadSpecificFiles("InternalFiles", ref items, reader))
          {
            return false;
          }
        }
        else if (reader.IsStartElement("CustomerFiles"))
        {
          if (!ReadSpecificFiles("CustomerFiles", ref items, reader))
          {
            return false;
          }
        }
        else if (reader.IsStartElement())
        {
          reader.ReadOuterXml();
        }
        else
        {
          break;
        }
      }

      reader.ReadEndElement();
      return true;
    }

    /// <summary>
    /// The section readers share one pattern: an empty element is stepped over and counts as
    /// success, and otherwise each child is read up to the closing tag. A false from any item
    /// aborts the whole read.
    /// </summary>
    bool ReadNodes(ref CategorizedItems items, XmlTextReader reader)
    {
      if (!reader.IsStartElement("Nodes"))
      {
        return false;
      }

      if (reader.IsEmptyElement)
      {
        reader.Read();
        reader.MoveToContent();
        return true;
      }

      reader.Read();
      reader.MoveToContent();

      while (true)
      {
        if (reader.IsStartElement("Node"))
        {
          if (!ReadNodeItem(ref items, reader))
          {
            return false;
          }
        }
        else if (reader.IsStartElement())
        {
          reader.ReadOuterXml();
        }
        else
        {
          break;
        }
      }

      reader.ReadEndElement();
      return true;
    }

    bool ReadNodeItem(ref CategorizedItems items, XmlTextReader reader)
    {
      if (!reader.IsStartElement("Node"))
      {
        return false;
      }

      // name, category and parentId are required. nameInDefaultLanguage falls back to name, and
      // checked and canCheck default to false when absent.
      string name = reader.GetAttribute("name");
      if (name == null)
      {
        return false;
      }

      string nameInDefaultLanguage = reader.GetAttribute("nameInDefaultLanguage");
      if (nameInDefaultLanguage == null)
      {
        nameInDefaultLanguage = name;
      }

      int category = -1;
      if (reader.MoveToAttribute("category"))
      {
        category = reader.ReadContentAsInt();
      }
      else
      {
        return false;
      }

      bool check = false;
      if (reader.MoveToAttribute("checked"))
      {
        check = reader.ReadContentAsBoolean();
      }

      bool canCheck = false;
      if (reader.MoveToAttribute("canCheck"))
      {
        canCheck = reader.ReadContentAsBoolean();
      }

      int parentId = -1;
      if (reader.MoveToAttribute("parentId"))
      {
        parentId = reader.ReadContentAsInt();
      }
      else
      {
        return false;
      }

      reader.MoveToElement();

      // Every Node becomes a SupportGroupItem, whatever its category.
      ReportTreeItem reportTreeItem = new SupportGroupItem(name, nameInDefaultLanguage, check, canCheck);

      SupportGroupItem parent;
      // parentId is a position in items, which at this point holds only earlier entries. An
      // out-of-range index, or a parent that is not a group, leaves the item unattached, but it is
      // still added with its parentId. For example, a third Node with parentId 0 is attached under
      // the first Node.
      if (parentId >= 0 && parentId < items.Count)
      {
        parent = items[parentId].ReportTreeItem as SupportGroupItem;
        if (parent != null)
        {
          parent.SupportChildItem.Add(reportTreeItem);
        }
      }

      CategorizedReportTreeItem item = new CategorizedReportTreeItem(reportTreeItem, (ReportFileCategory)category, parentId);
      items.Add(item);

      // Node content is not used; any child elements are skipped so the reader ends up just past
      // this Node.
      if (reader.IsEmptyElement)
      {
        reader.Read();
        reader.MoveToContent();
        return true;
      }

      reader.Read();
      reader.MoveToContent();
      while (true)
      {
        if (reader.IsStartElement())
        {
          reader.ReadOuterXml();
        }
        else
        {
          break;
        }
      }

      reader.ReadEndElement();
      return true;
    }

    bool ReadSpecificFiles(string specificFiles, ref CategorizedItems items, XmlTextReader reader)
    {
      if (!reader.IsStartElement(specificFiles))
      {
        return false;
      }

      if (reader.IsEmptyElement)
      {
        reader.Read();
        reader.MoveToContent();
        return true;
      }

      reader.Read();
      reader.MoveToContent();

      while (true)
      {
        if (reader.IsStartElement("File"))
        {
          if (!ReadFileItem(ref items, reader))
          {
            return false;
          }
        }
        else if (reader.IsStartElement())
        {
          reader.ReadOuterXml();
        }
        else
        {
          break;
        }
      }
      reader.ReadEndElement();
      return true;
    }

    bool ReadFileItem(ref CategorizedItems items, XmlTextReader reader)
    {
      if (!reader.IsStartElement("File"))
      {
        return false;
      }

      // name, originalPath, category and parentId are required. uniquePath becomes empty when
      // missing, and checked, canCheck and considerPathInZip default to false.
      string name = reader.GetAttribute("name");
      if (name == null)
      {
        return false;
      }

      string originalPath = reader.GetAttribute("originalPath");
      if (originalPath == null)
      {
        return false;
      }

      string uniquePath = reader.GetAttribute("uniquePath");
      if (uniquePath == null)
      {
        uniquePath = "";
      }

      int category = -1;
      if (reader.MoveToAttribute("category"))
      {
        category = reader.ReadContentAsInt();
      }
      else
      {
        return false;
      }

      ReportFileCategory fileCategory = (ReportFileCategory)category;

      bool check = false;
      if (reader.MoveToAttribute("checked"))
      {
        check = reader.ReadContentAsBoolean();
      }

      bool canCheck = false;
      if (reader.MoveToAttribute("canCheck"))
      {
        canCheck = reader.ReadContentAsBoolean();
      }

      int parentId = -1;
      if (reader.MoveToAttribute("parentId"))
      {
        parentId = reader.ReadContentAsInt();
      }
      else
      {
        return false;
      }

      bool considerPathInZip = false;
      if (reader.MoveToAttribute("considerPathInZip"))
      {
        considerPathInZip = reader.ReadContentAsBoolean();
      }

      reader.MoveToElement();

      // Builds the local copy path. Customer and product files live in their own subfolders of the
      // support folder and other categories sit directly in it, then uniquePath and name are
      // appended. A customer file a.log with uniquePath 2 maps to
      // SupportDir\CustomerFiles\2\a.log, and an empty uniquePath adds no level.
      string dir = mSupportDir;

      switch (fileCategory)
      {
        case ReportFileCategory.CustomerFile:
          dir = Path.Combine(dir, mCustomerFiles);
          break;
        case ReportFileCategory.ProductFile:
          dir = Path.Combine(dir, mProductFiles);
          break;
      }

      dir = Path.Combine(dir, uniquePath);
      dir = Path.Combine(dir, name);
      FileInfo fileInfo = new FileInfo(dir);
      ReportFileItem reportFileItem = new ReportFileItem(fileInfo, check, canCheck, considerPathInZip);

      // originalPath records where the file came from, kept apart from the local copy location
      // built above.
      ReportExtFileItem reportTreeItem = new ReportExtFileItem(originalPath, reportFileItem);

      SupportGroupItem parent;
      // As with nodes, the file is attached only if parentId points at an already-read group. The
      // writer emits Nodes first, so the index refers to a Node entry.
      if (parentId >= 0 && parentId < items.Count)
      {
        parent = items[parentId].ReportTreeItem as SupportGroupItem;
        if (parent != null)
        {
          parent.SupportChildItem.Add(reportTreeItem);
        }
      }

      CategorizedReportTreeItem item = new CategorizedReportTreeItem(reportTreeItem, fileCategory, parentId);
      items.Add(item);

      if (reader.IsEmptyElement)
      {
        reader.Read();
        reader.MoveToContent();
        return true;
      }

      reader.Read();
      reader.MoveToContent();
      while (true)
      {
        if (reader.IsStartElement())
        {
          reader.ReadOuterXml();
        }
        else
        {
          break;
        }
      }

      reader.ReadEndElement();
      return true;
    }
  }

  /// <summary>
  /// Only a filtered subset of the items is written, so parent indices must be renumbered to
  /// positions among the written Node elements.
  /// </summary>
  class ReportTreeItemWriter : ReportTreeItemReadWrite
  {
    /// <summary>
    /// Maps an item's index in the source list to its index among the written Node elements. -1
    /// maps to itself so top-level items stay top-level.
    /// </summary>
    Dictionary<int, int> mParentConversion = new Dictionary<int, int>();
    internal ReportTreeItemWriter()
    {
      mParentConversion.Add(-1, -1);
    }

    /// <summary>
    /// Returns false for an empty path or for any exception while writing. That includes a parentId
    /// whose item was not written as a node, because the map lookup then throws.
    /// </summary>
    internal bool WriteFile(string filePath, int countryCode, CategorizedItems items)
    {
      if (string.IsNullOrEmpty(filePath))
      {
        return false;
      }

      try
      {
        using (StreamWriter writer = new StreamWriter(filePath))
        {
          WriteStream(countryCode, items, writer);
        }
      }
      catch (Exception)
      {
        return false;
      }
      return true;
    }

    private void WriteStream(int countryCode, CategorizedItems items, StreamWriter writer)
    {
      writer.AutoFlush = false;

      using (XmlTextWriter xmlWriter = new XmlTextWriter(writer))
      {
        // The layout is a ReportFiles root with supportVersion and language attributes, holding
        // Nodes, ProductFiles, InternalFiles and CustomerFiles in that order.
        xmlWriter.Formatting = Formatting.Indented;
        xmlWriter.WriteStartDocument();
        xmlWriter.WriteStartElement("ReportFiles");
        WriteAttributeInt("supportVersion", cCurrentVersion, xmlWriter);
        WriteAttributeInt("language", countryCode, xmlWriter);
        WriteItems(items, xmlWriter);
        xmlWriter.WriteEndElement();
        xmlWriter.WriteEndDocument();
        xmlWriter.Flush();
      }
    }

    /// <summary>
    /// Product files are all written with considerPathInZip. Internal files are all written without
    /// it. Customer files are written only when checked.
    /// </summary>
    private void WriteItems(CategorizedItems items, XmlTextWriter writer)
    {
      writer.WriteStartElement("Nodes");
      WriteNodes(items, writer);
      writer.WriteEndElement();

      writer.WriteStartElement("ProductFiles");
      WriteSpecialFiles(ReportFileCategory.ProductFile, false, true, items, writer);
      writer.WriteEndElement();

      writer.WriteStartElement("InternalFiles");
      WriteSpecialFiles(ReportFileCategory.InternalFile, false, false, items, writer);
      writer.WriteEndElement();

      writer.WriteStartElement("CustomerFiles");
      WriteSpecialFiles(ReportFileCategory.CustomerFile, true, false, items, writer);
      writer.WriteEndElement();
    }

    private void WriteNodes(CategorizedItems items, XmlTextWriter writer)
    {
      if (items == null)
      {
        return;
      }

      // child is the item's index in the full list and advances for every item, files included;
      // parent is the next Node position in the file. With item 0 a group, item 1 an unchecked
      // customer group and item 2 a group with ParentId 0, the map gets 0 to 0 and 2 to 1, and
      // item 2 is written with parentId 0.
      int parent = 0;
      int child = 0;

      foreach (CategorizedReportTreeItem itemComplex in items)
      {
        if ((itemComplex.ReportTreeItem != null) && (itemComplex.ReportTreeItem is SupportGroupItem))
        {
          // Groups in the customer category are kept only when checked; groups of any other
          // category are always written.
          if (itemComplex.ReportTreeItem.Checked || itemComplex.Category != ReportFileCategory.CustomerFile)
          {
            mParentConversion.Add(child, parent);

            writer.WriteStartElement("Node");
            writer.WriteAttributeString("name", itemComplex.ReportTreeItem.Name);
            writer.WriteAttributeString("nameInDefaultLanguage", (itemComplex.ReportTreeItem as SupportGroupItem).NameInDefaultLanguage);
            WriteAttributeInt("category", (int)itemComplex.Category, writer);
            WriteAttributeBool("checked", itemComplex.ReportTreeItem.Checked, writer);
            WriteAttributeBool("canCheck", itemComplex.ReportTreeItem.CanCheck, writer);
            // The parent's renumbered position is looked up here, which needs the parent to have
            // been added to the map earlier in this loop.
            WriteAttributeInt("parentId", (mParentConversion[itemComplex.ParentId]), writer);
            writer.WriteEndElement();
            parent++;
          }
        }
        child++;
      }
    }

    private void WriteSpecialFiles(ReportFileCategory category, bool onlyCheckedItems, bool writeConsiderPathInZip, CategorizedItems items, XmlTextWriter writer)
    {
      if (items == null)
      {
        return;
      }

      ReportExtFileItem reportExtFileItem;
      foreach (CategorizedReportTreeItem itemComplex in items)
      {
        if ((itemComplex.ReportTreeItem != null) && itemComplex.Category == category)
        {
          // onlyCheckedItems filters out unchecked entries. Only ReportExtFileItem entries are
          // written; other item types in the category are skipped.
          if (itemComplex.ReportTreeItem.Checked || !onlyCheckedItems)
          {
            if (itemComplex.ReportTreeItem is ReportExtFileItem)
            {
              reportExtFileItem = itemComplex.ReportTreeItem as ReportExtFileItem;
              writer.WriteStartElement("File");
              writer.WriteAttributeString("name", itemComplex.ReportTreeItem.Name);
              string attr = "";
              // Missing values are written as empty attributes, so the reader, which requires
              // originalPath, still finds it.
              if ((reportExtFileItem != null) && !string.IsNullOrEmpty(reportExtFileItem.OriginalPath))
              {
                attr = reportExtFileItem.OriginalPath;
              }
              writer.WriteAttributeString("originalPath", attr);
              attr = "";
              if ((reportExtFileItem != null) && !string.IsNullOrEmpty(reportExtFileItem.UniquePath))
              {
                attr = reportExtFileItem.UniquePath;
              }
              writer.WriteAttributeString("uniquePath", attr);
              WriteAttributeInt("category", (int)itemComplex.Category, writer);
              WriteAttributeBool("checked", itemComplex.ReportTreeItem.Checked, writer);
              WriteAttributeBool("canCheck", itemComplex.ReportTreeItem.CanCheck, writer);
              WriteAttributeInt("parentId", (mParentConversion[itemComplex.ParentId]), writer);
              if (writeConsiderPathInZip)
              {
                WriteAttributeBool("considerPathInZip", reportExtFileItem.ConsiderPathInZip, writer);
              }
              writer.WriteEndElement();
            }
          }
        }
      }
    }

    /// <summary>
    /// WriteValue uses XML formatting rules, so ints are culture-invariant and bools become true or
    /// false, matching ReadContentAsInt and ReadContentAsBoolean.
    /// </summary>
    private void WriteAttributeInt(string attribute, int value, XmlTextWriter writer)
    {
      writer.WriteStartAttribute(attribute);
      writer.WriteValue(value);
      writer.WriteEndAttribute();
    }

    private void WriteAttributeBool(string attribute, bool value, XmlTextWriter writer)
    {
      writer.WriteStartAttribute(attribute);
      writer.WriteValue(value);
      writer.WriteEndAttribute();
    }
  }
}
