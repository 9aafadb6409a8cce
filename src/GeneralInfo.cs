/*
 * Wraps an INI file of general report data: format version, start reason, time, operating system,
 * support provider assembly and product texts. Every property reads or writes the INI file through
 * IniFileHelper on each access, so the instance only holds the file path and nothing is cached.
 * Create fills a new file in the support directory; Open loads one from a report directory,
 * rejecting files with a newer format version and converting an older file layout when the INI
 * file is absent. UpdateToNewVersion raises a converted version-1 file to the current version.
 */
using System;
using System.IO;
using Vector.CommonUtilities;
using Vector.SupportAssistant;

namespace SupportHelper
{
    /// <summary>
    /// Class to load and write the general support information file
    /// </summary>
    internal class GeneralInfo
    {
        #region Private members and constants

        /// <summary>
        /// Current format version written by Create; Open rejects files whose stored version is
        /// greater than this.
        /// </summary>
        public const int cFormatVersion = 2;
        /// <summary>
        /// Version assigned to files converted from the legacy layout, until UpdateToNewVersion
        /// raises it.
        /// </summary>
        public const int cFormatVersionOld = 1;
        private const string cGeneralInfoFileName = "GeneralInfo.ini";
        /// <summary>
        /// Legacy layout file whose System values are copied into a new GeneralInfo.ini.
        /// </summary>
        private const string cSupportInfoName = "VectorSupportInfo.ini";
        /// <summary>
        /// Older layout that cannot be converted; its presence only adds a hint to the error
        /// message.
        /// </summary>
        private const string cSupportInfoNameOld = "SupportFiles.txt";

        private const string cSectSystem                = "System";
        private const string cKeySupportVersion         = "SupportVersion";
        private const string cKeyStartInfo              = "StartInfo"; 
        private const string cKeyOS                     = "OS";
        private const string cKeyDateTime               = "DateTime";
        private const string cSectSupportProvider       = "SupportProvider";
        private const string cKeyAssembly               = "Assembly";
        private const string cKeyProductShortName       = "ProductShortName";
        private const string cKeyProductInfo            = "ProductInfo";
        private const string cKeyProductDetails         = "ProductDetails";
        
        private string mGeneralInfoFileName;

        #endregion
        #region Constructors and Destructors
        private GeneralInfo(string fileName)
        {
            mGeneralInfoFileName = fileName;
        }

        #endregion
        #region Methods

        internal static GeneralInfo Open(string supportDir)
        {
            GeneralInfo generalInfo = null;
            try
            {
                string newReportFile = Path.Combine(supportDir, cGeneralInfoFileName);
                if (File.Exists(newReportFile))
                {
                    generalInfo = new GeneralInfo(newReportFile);
                    // A missing SupportVersion key reads as 0, so such a file passes this check;
                    // only versions above 2 are refused.
                    if (generalInfo.FormatVersion > GeneralInfo.cFormatVersion)
                    {
                        // wrong version -> ErrorMessage
                        string strError = Resources.GlobalStringResources.InvalidZipFile;
                        strError += Environment.NewLine + Resources.GlobalStringResources.TryNewerVersionForLoad;
                        ErrorMessage.ShowErrorMessage(strError);
                        // The error has already been shown to the user when null is returned here.
                        generalInfo = null;
                    }
                }
                else
                {
                    // Without GeneralInfo.ini the directory is treated as an older report; this
                    // creates the INI file from legacy data, or shows an error and returns null.
                    generalInfo = CreateFromLegacyCANoeReport(supportDir);
                }
            }
            catch (Exception)
            {
                generalInfo = null;
            }

            return generalInfo;
        }

        internal static GeneralInfo Create(string supportProviderName, SupportReason reason, DateTime supportTime)
        {
            GeneralInfo generalInfo = null;
            try
            {
                // Each assignment below writes one key to the file at once; the product texts are
                // not written here and are set through their own properties.
                generalInfo = new GeneralInfo(Path.Combine(DirectoryAndFiles.SupportDirectory,cGeneralInfoFileName));
                generalInfo.FormatVersion = GeneralInfo.cFormatVersion;
                generalInfo.SupportReason = reason;
                generalInfo.SupportTime = supportTime;
                generalInfo.SupportProviderAssembly = supportProviderName;
                generalInfo.OperationSystem = FindOperatingSystem();
            }
            catch (Exception)
            {
                generalInfo = null;
            }
            return generalInfo;
        }

        /// <summary>
        /// For updating ini files to the format of the newest version
        /// </summary>
        internal void UpdateToNewVersion()
        {
            // Only version 1 is raised; a file with version 0 (key missing) or already 2 is left
            // unchanged.
            if (FormatVersion == cFormatVersionOld)
                FormatVersion = cFormatVersion;
        }

        #endregion

        #region Properties

        internal int FormatVersion
        {
            // Returns 0 when the key is missing.
            get { return IniFileHelper.GetIniInt(cSectSystem, cKeySupportVersion, 0, mGeneralInfoFileName); }
            set { IniFileHelper.WriteIniInt(cSectSystem, cKeySupportVersion, value , mGeneralInfoFileName); }
        }
        
        internal string OperationSystem
        {
            get { return IniFileHelper.GetIniString(cSectSystem, cKeyOS, "-", mGeneralInfoFileName); }
            set { IniFileHelper.WriteIniString(cSectSystem, cKeyOS, value, mGeneralInfoFileName); }
        }

        internal SupportReason SupportReason
        {
            get
            {
                // A missing key falls back to UserStart, and an integer not defined in the enum
                // also maps to UserStart, e.g. a stored 99 when no member has that value.
                int reason = IniFileHelper.GetIniInt(cSectSystem, cKeyStartInfo, (int)SupportReason.UserStart, mGeneralInfoFileName);
                if (Enum.IsDefined(typeof(SupportReason), reason))
                    return ((SupportReason)reason);
                else
                    return SupportReason.UserStart;
             }
            set
            {
                IniFileHelper.WriteIniInt(cSectSystem, cKeyStartInfo, (int)value, mGeneralInfoFileName);
            }
        }

        internal DateTime SupportTime
        {
            get
            {
                DateTime supporttime;
                string strSupporttime = IniFileHelper.GetIniString(cSectSystem, cKeyDateTime, "", mGeneralInfoFileName);
                // Stored in invariant culture so it parses the same on any machine; a missing or
                // unparsable value leaves DateTime.MinValue, because TryParse sets that on failure
                // and its result is not checked.
                DateTime.TryParse(strSupporttime, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None, out supporttime); 
                return supporttime;
            }
            set
            {
                IniFileHelper.WriteIniString(cSectSystem, cKeyDateTime, value.ToString(System.Globalization.DateTimeFormatInfo.InvariantInfo), mGeneralInfoFileName);
            }
        }

        internal string SupportProviderAssembly
        {
            get { return IniFileHelper.GetIniString(cSectSupportProvider, cKeyAssembly, "", mGeneralInfoFileName); }
            // Private setter: only Create and the legacy conversion record the provider assembly.
            private set { IniFileHelper.WriteIniString(cSectSupportProvider, cKeyAssembly, value, mGeneralInfoFileName); }
        }

        internal string FilePath{ get { return mGeneralInfoFileName; } }

        internal string ProductShortName
        {
            get { return IniFileHelper.GetIniString(cSectSystem, cKeyProductShortName, "-", mGeneralInfoFileName); }
            set { IniFileHelper.WriteIniString(cSectSystem, cKeyProductShortName, value, mGeneralInfoFileName); }
        }

        internal string ProductInfo
        {
            get { return IniFileHelper.GetIniString(cSectSystem, cKeyProductInfo, "-", mGeneralInfoFileName); }
            set { IniFileHelper.WriteIniString(cSectSystem, cKeyProductInfo, value, mGeneralInfoFileName); }
        }
        internal string ProductDetails
        {
            get { return IniFileHelper.GetIniString(cSectSystem, cKeyProductDetails, "-", mGeneralInfoFileName); }
            set { IniFileHelper.WriteIniString(cSectSystem, cKeyProductDetails, value, mGeneralInfoFileName); }
        }
        #endregion

        #region Utilities
        private static GeneralInfo CreateFromLegacyCANoeReport(string supportDir)
        {
            GeneralInfo generalInfo = null;

            try
            {
                // try to load old format from Version 3.1.3
                string oldVersionFilename = Path.Combine(supportDir, cSupportInfoName);

                if (File.Exists(oldVersionFilename))
                {
                    // The new INI file goes into the report directory next to the legacy file, not
                    // into the support directory used by Create.
                    generalInfo = new GeneralInfo(Path.Combine(supportDir, cGeneralInfoFileName));
                    // Marked as version 1 so that UpdateToNewVersion can later recognise a
                    // converted file.
                    generalInfo.FormatVersion = GeneralInfo.cFormatVersionOld;
                    generalInfo.SupportProviderAssembly = "Vector.CANalyzer.SupportProvider.dll"; // overwrites wrong strings in CANoe<=8.0 files

                    // Default 0 is used when the key is missing; an undefined value is not copied,
                    // and the new file then has no StartInfo, which its getter reads as UserStart.
                    int reason = IniFileHelper.GetIniInt(cSectSystem, cKeyStartInfo, 0, oldVersionFilename);
                    if (Enum.IsDefined(typeof(SupportReason), reason))
                        generalInfo.SupportReason = (SupportReason)reason;


                    DateTime supporttime;
                    string strSupporttime = IniFileHelper.GetIniString(cSectSystem, cKeyDateTime, "", oldVersionFilename);
                    // Only a parsable time is copied; otherwise SupportTime later reads as
                    // DateTime.MinValue.
                    if (DateTime.TryParse(strSupporttime, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None, out supporttime))
                        generalInfo.SupportTime = supporttime;

                    generalInfo.OperationSystem = IniFileHelper.GetIniString(cSectSystem, cKeyOS, "-", oldVersionFilename);
                }
                else
                {   // notify user that this zip file is invalid
                    string strError = Resources.GlobalStringResources.InvalidZipFile;
                    // try to check for really old version 3.1.2
                    oldVersionFilename = Path.Combine(supportDir, cSupportInfoNameOld);
                    if (File.Exists(oldVersionFilename))
                    {
                        // show valid errormessage
                        strError += Environment.NewLine + Resources.GlobalStringResources.TryOlderVersionForLoad;
                    }
                    // This branch always shows an error and returns null, with the older-version
                    // hint only when the older file exists.
                    ErrorMessage.ShowErrorMessage(strError);
                }

            }
            catch (Exception)
            {
                // Any I/O or INI failure during conversion yields null.
                generalInfo = null;
            }

            return generalInfo;

        }
        /// <summary>
        /// Builds a display text from Environment.OSVersion: a known version number is mapped to a
        /// name, others keep "Windows major.minor", then service pack and bitness are appended.
        /// E.g. version 6.1 on Win32NT with service pack "Service Pack 1" on a 64-bit OS gives
        /// "Windows 7 Service Pack 1 (64 bit)"; version 10.0 gives "Windows 10.0" followed by the
        /// same suffixes.
        /// </summary>
        private static string FindOperatingSystem()
        {
            string os = "-";
            string unsupported = Resources.GlobalStringResources.UnsupportedVersion;
            try
            {
                OperatingSystem osi = System.Environment.OSVersion;

                os = "Windows " + osi.Version.Major.ToString() + "." + osi.Version.Minor.ToString();
                switch (osi.Version.Major)
                {
                    case 6:
                        switch (osi.Version.Minor)
                        {
                            case 3:
                                // Within major version 6 the platform decides between the client
                                // name and the server name, which gets the unsupported prefix.
                                if (osi.Platform == System.PlatformID.Win32NT)
                                    os = "Windows 8.1";
                                else
                                    os = unsupported + "Windows Server 2012 R2";
                                break;
                            case 2:
                                if (osi.Platform == System.PlatformID.Win32NT)
                                    os = "Windows 8";
                                else
                                    os = unsupported + "Windows Server 2012";
                                break;
                            case 1:
                                if (osi.Platform == System.PlatformID.Win32NT)
                                    os = "Windows 7";
                                else
                                    os = unsupported + "Windows Server 2008 R2";
                                break;
                            case 0:
                                if (osi.Platform == System.PlatformID.Win32NT)
                                    os = "Windows Vista";
                                else
                                    os = unsupported + "Windows Server 2008";
                                break;
                        }
                        break;
                    // 5.1 and 5.2 are named; 5.0 keeps the generic "Windows 5.0" text.
                    case 5:
                        if (osi.Version.Minor == 1)
                            os = "Windows XP";
                        else if (osi.Version.Minor == 2)
                            os = unsupported + "Windows Server 2003 or 2003 R2";
                        break;
                }
                // An empty service pack string still adds the separating space.
                os = os + " " + osi.ServicePack;
                os = os + (System.Environment.Is64BitOperatingSystem ? " (64 bit)" : " (32 bit)");
            }
            catch (Exception)
            {
                // do nothing if the detection fails
            }
            // On failure returns "-" or whatever text was built before the exception.
            return os;
        }
        #endregion
   }
}
