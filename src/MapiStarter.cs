/*
 * Sends a report file by mail through an external helper program placed next to the application.
 * SendMail checks the attachment, and StartMapiStarter picks the 32- or 64-bit helper by reading
 * the machine type from the PE header of the default mail client found in the registry. It passes
 * recipient, attachment, subject and password as escaped quoted arguments, waits for the helper to
 * exit and returns its exit code, which SendMail maps to a SendResult. Each step catches
 * exceptions and falls back to an error or default value.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Win32;

namespace SupportHelper
{
    /// <summary>
    /// Starter for the MapiStarter32/64 application
    /// </summary>
    static class MapiStarter
    {
        #region Private members and constants && types
        private const string cMapiStarterExe = "MapiStarter.exe";
        private const string cMapiStarter = "MapiStarter";
        
        /// <summary>
        /// Values of the machine field in a PE file header; only x64 selects the 64-bit helper.
        /// </summary>
        private enum MachineType : int
        {
            Native      = 0x0,
            I386        = 0x14c,
            Itanium     = 0x0200,
            x64         = 0x8664
        }
        
        #endregion
        #region properties and methods 

        /// <summary>
        /// True when a default mail client command could be read from the registry; the registry is
        /// read again on each access.
        /// </summary>
        internal static bool IsEMailClientInstalled { get { return GetEMailClient() != ""; } }
        
        internal static SendResult SendMail(IntPtr windowHandle, string attachmentFile, string usedPW, string supportEmail)
        {
            SendResult res = SendResult.Error;
            try
            {
                // A missing or nonexistent attachment skips starting the helper and returns Error.
                if (!String.IsNullOrEmpty(attachmentFile) && File.Exists(attachmentFile))
                {
                    int ret = StartMapiStarter(windowHandle, attachmentFile, usedPW, supportEmail);

                    // Exit code 0 means sent and 1 means cancelled; any other code, including -1
                    // when the helper was not started, maps to Error.
                    switch (ret)
                    {
                        case 0:     // Die Mail wurde erfolgreich gesendet
                            res = SendResult.Success;
                            break;
                        case 1:     // Abbruch durch den Nutzer
                            res = SendResult.CancelByUser;
                            break;
                        default:    // Fehler
                            break;
                    }
                }
            }
            catch(Exception)
            {} 
            return res;
        }



        private static int StartMapiStarter(IntPtr windowHandle, string attachmentFile, string usedPW, string supportEmail)
        {
            int iRetCode = -1;

            try
            {
                string strSubject = Resources.GlobalStringResources.EmailSubject;
                string strSupportMail = supportEmail;
                if (String.IsNullOrEmpty(strSupportMail))
                {
                    strSupportMail = Resources.GlobalStringResources.SupportEmail;
                }
                string strMapiStarterPath = Application.StartupPath;

                string newExeString;
                // If the mail client path cannot be read, GetMachineType returns I386 and the
                // 32-bit helper is used.
                if (IsEMailClient64Bit)
                    newExeString = cMapiStarter + "64.exe";
                else
                    newExeString = cMapiStarter + "32.exe";

                strMapiStarterPath = Path.Combine(strMapiStarterPath, newExeString);

                using (Process proc = new Process())
                {
                    proc.StartInfo.FileName = strMapiStarterPath;

                    // If the helper file is missing, nothing is started and -1 is returned.
                    if (File.Exists(proc.StartInfo.FileName))
                    {
                        // The window handle goes as a decimal number after -w; the other values
                        // are escaped so embedded quotes and backslashes survive inside the
                        // surrounding quotes.
                        proc.StartInfo.Arguments = String.Format(
                            "-w{0} -r\"{1}\" -f\"{2}\" -s\"{3}\" -b\"{4}\"",
                            windowHandle.ToInt64().ToString(),
                            EscapeArgument(strSupportMail), 
                            EscapeArgument(attachmentFile),
                            EscapeArgument(strSubject),
                            EscapeArgument(usedPW));

                        proc.Start();
                        // Blocks the calling thread until the helper exits, so the exit code is
                        // available.
                        proc.WaitForExit();
                        iRetCode = proc.ExitCode;
                    }
                }
            }
            catch (Exception)
            { }

            return iRetCode;
        }

        // escapes a value for use inside a quoted command line argument
        private static string EscapeArgument(string value)
        {
            // Null yields an empty string, i.e. an empty quoted argument.
            if (value == null)
                return string.Empty;

            StringBuilder builder = new StringBuilder();
            // Backslashes are held back and counted until the next character shows whether they
            // precede a quote, since only then do they need escaping.
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                }
                else if (c == '"')
                {
                    // Before a quote, n backslashes become 2n+1: e.g. a\"b (one backslash) becomes
                    // a\\\"b, which the Windows command-line parser reads back as a\"b.
                    builder.Append('\\', backslashes * 2 + 1);
                    builder.Append('"');
                    backslashes = 0;
                }
                else
                {
                    builder.Append('\\', backslashes);
                    builder.Append(c);
                    backslashes = 0;
                }
            }
            // Trailing backslashes are doubled because the caller appends a closing quote; e.g.
            // C:\dir\ becomes C:\dir\\.
            builder.Append('\\', backslashes * 2);
            return builder.ToString();
        }

        private static bool IsEMailClient64Bit
        {
            get
            {
                string path = GetEMailClient();
                MachineType mT = GetMachineType(path);
                return (mT==MachineType.x64);
            }
        }

        private static string GetEMailClient()
        {
            //Installierter Publisher Client: (MSOOUTL.exe '/publisher')
            //"C:\Program Files\Microsoft Office\Office12\OUTLOOK.EXE" /profile "Outlook" /publisher "%1"
            //Installierter Thunderbird Client:
            //"C:\Programme\Mozilla Thunderbird\thunderbird.exe" -osint -compose "subject=%SUBJECT%,body=%BODY%,to=%USERTO%,attachment=%ATTACHFILE%"
            //keine MailClient installiert

            string path = "";
            try
            {
                // The default value of the mail clients key names the default client; if it is
                // missing, ToString throws and the path stays empty.
                object valueName = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Clients\\Mail", "", null);
                object regObject = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Clients\\Mail\\" + valueName.ToString() + "\\shell\\open\\command", "", null);
                string tmp = regObject as string;
                
                // A quoted command such as "C:\x\app.exe" /a splits into an empty element, the
                // path and the rest, so element 1 is the path; an unquoted command stays whole as
                // element 0.
                string[] strArray = tmp.Split('"');

                if (strArray.Length > 1)
                {
                    path = strArray[1];
                }
                else if (strArray.Length > 0)
                {
                    path = strArray[0];
                }
            }
            catch(Exception)
            {}

            return path;
        }
        private static MachineType GetMachineType(string fileName)
        {
            MachineType result = MachineType.I386;
            try
            {
                // Only the first 4096 bytes are read; a PE header beyond that range throws and
                // leaves the I386 default.
                byte[] data = new byte[4096];
                using (Stream s = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    s.Read(data, 0, 4096);
                }
                // dos header is 64 bytes, last element, long (4 bytes) is the address of the PE header
                int PE_HEADER_ADDR = BitConverter.ToInt32(data, 0x3c);
                // The machine field is the 16-bit value right after the four-byte PE signature.
                int machineUint = BitConverter.ToUInt16(data, PE_HEADER_ADDR + 4);
                result = (MachineType)machineUint;
            }
            catch(Exception)
            {
                //This might comprise errors in files from different bit systems, therefore this is fine
            }
            // Any failure, such as an empty path or an unreadable or short file, returns I386.
            return result;
        }
        #endregion
    }
}
