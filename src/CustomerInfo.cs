/*
 * Reads and writes a plain-text file holding a password, a problem description and customer
 * contact data, split into bracketed header sections. Create builds the path in the support
 * directory and leaves an empty file there, while Open binds to an existing file in a given
 * directory; both return null on failure. Write replaces the whole file with the three sections,
 * and Read parses the description and contact sections back out, skipping the password section.
 */
using System;
using System.IO;

namespace SupportHelper
{
	/// <summary>
	///  Class to load and write the customer information file.
	/// </summary>
	internal class CustomerInfo
	{
        #region Private members and constants

        /// <summary>
        /// Bare file name; each instance keeps its full path in mFileName.
        /// </summary>
        private const string cCustomerInfoFileName = "CustomerInfo.txt";
        /// <summary>
        /// Section headers must match whole lines exactly, because Read compares each line to them
        /// with ==.
        /// </summary>
        private const string cHeaderPassword   = "[Password]";
        private const string cHeaderDescription= "[Description]";
		private const string cHeaderCustomer   = "[Customer]";

		private string mFileName;

		#endregion

		#region Constructors and Destructors

		private CustomerInfo(string fileName)
		{
			mFileName = fileName;
        }

        #endregion
	
        #region Methods

        internal static CustomerInfo Create()
        {
            CustomerInfo customerInfo;
            StreamWriter writer = null;
            try
            {
                customerInfo = new CustomerInfo(Path.Combine(DirectoryAndFiles.SupportDirectory,cCustomerInfoFileName));
                // Opening with append set to false creates or truncates the file, so a fresh
                // report starts with an empty customer file; the writer is closed again at once.
                writer = new StreamWriter(customerInfo.FilePath, false);
            }
            catch (Exception)
            {
                // Any failure in building the path or creating the file makes Create return null,
                // so callers must check the result.
                customerInfo = null;
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }

            return customerInfo;
        }

        internal static CustomerInfo Open(string supportDir)
        { 
            CustomerInfo customerInfo = null;
            try
            {
                string fileName = Path.Combine(supportDir, cCustomerInfoFileName);
                // No instance is returned unless the file already exists, so a null result also
                // means the directory had no customer file.
                if (File.Exists(fileName))
                    customerInfo = new CustomerInfo(fileName);                
            }
            catch (Exception)
            { }

            return customerInfo;
        }

		/// <summary>
        /// Writes support description and password file
		/// </summary>
        /// <param name="usedPW">The password which to protect support content</param>
		/// <param name="contact">The contact data of the customer</param>
		/// <param name="description">The problem description</param>
        internal void Write(string usedPW, string contact, string description)
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(mFileName, false))
                {
                    writer.WriteLine(CustomerInfo.cHeaderPassword );
                    writer.WriteLine(usedPW);
                    writer.WriteLine(CustomerInfo.cHeaderDescription);
                    // Bare \n line breaks become \r\n so multi-line text is stored as separate
                    // lines; Read turns them back into \n.
                    writer.WriteLine(description.Replace("\n", "\r\n"));
                    writer.WriteLine(CustomerInfo.cHeaderCustomer);
                    writer.WriteLine(contact.Replace("\n", "\r\n"));
                }
            }
            catch (Exception)
            {
                // do nothing if file writing fails
            }
        }

        internal bool Read(out string contact, out string description)
        {
            contact = string.Empty;
            description  = string.Empty;
            FileStream stream = null;
            StreamReader reader = null;
            bool bSuccess = true;
            try
            {

                FileInfo fileInfo = new FileInfo(mFileName);
                if (fileInfo.Exists)
                {
                   // FileShare.ReadWrite lets the file be read while another handle still has it
                   // open for writing.
                   stream = fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                   reader = new StreamReader(stream);
                   string zeile;
                   // 0 means before any known section (this covers the password lines), 1 the
                   // description and 2 the contact; header lines themselves are never stored.
                   int iLineMode = 0;
                   while ((zeile = reader.ReadLine()) != null)
                   {
                        if (zeile == CustomerInfo.cHeaderDescription)
                        {
                            iLineMode = 1;
                        }
                        else if (zeile == CustomerInfo.cHeaderCustomer)
                        {
                            iLineMode = 2;
                        }
                        else if (iLineMode == 1)
                        {
                            description = description + zeile + '\n';
                        }
                        else if (iLineMode == 2)
                        {
                            contact = contact + zeile + '\n';
                        }
                   }

                    // Each stored line got a trailing \n, so trimming removes the last one; e.g.
                    // lines "a" and "b" under [Description] give "a\nb".
                    description = description.TrimEnd('\n');
                    contact = contact.TrimEnd('\n');

                }

            }
            catch (Exception)
            {
                // Only an exception yields false; a missing file returns true with both outputs
                // empty.
                bSuccess = false;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
                if (stream != null)
                    stream.Close();
            }
            return bSuccess;
        }

        #endregion

        #region Properties

        internal static string FileName { get { return cCustomerInfoFileName; } }
        internal string FilePath{ get { return mFileName; } }
        internal static string CustomerInfoFileName{ get { return cCustomerInfoFileName; } }
		#endregion

   }
}
