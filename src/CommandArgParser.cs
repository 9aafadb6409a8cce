/*
 * Parses the program's command-line arguments once, in the constructor, into read-only settings:
 * support provider, support reason, silent mode, GUI language as a country code, and a report file
 * name. Arguments that start with a dash are split at the first colon into an option letter and a
 * value. Unknown letters, and values that fail to parse, are ignored and leave the defaults in
 * place. An argument without a dash is taken as a report file only when it is the sole argument.
 */
namespace SupportHelper
{
    using System;
    using System.Linq;
    using Vector.SupportAssistant;

    class CommandArgParser
    {
        private const string cOptionFlagChar = "-";
        private const string cOptionSeparator = ":";

        private const string cSupportProviderOption = "p";
        private const string cSupportReasonOption = "r";
        private const string cSilentModeOption = "s";
        private const string cGuiLanguageOption = "l";

        /// <summary>
        /// These are the defaults kept when an option is absent or invalid; a CountryCode of -1
        /// means no supported language was given.
        /// </summary>
        private bool mSilentMode = false;
        private string mSupportProvider = "";
        private SupportReason mSupportReason = SupportReason.GeneralCaseCreation;
        private string mReportName = "";
        private int mCountryCode = -1;

        internal CommandArgParser(string[] args)
        {
            // Later arguments overwrite earlier ones, so a repeated option keeps its last valid
            // value.
            foreach (string s in args)
            {
                if (!string.IsNullOrEmpty(s))
                {
                    if (s.StartsWith(cOptionFlagChar))
                    {
                        //option with name:value
                        int separatorIdx = s.IndexOf(cOptionSeparator);
                        // Example: "-p:Name:X" gives option "p" and value "Name:X", since only the
                        // first colon splits; "-s" with no colon gives option "s" and an empty
                        // value, and "-s:" also gives an empty value. Option letters are compared
                        // case-sensitively, so "-P" is ignored.
                        string option = (separatorIdx > 0) ? s.Substring(1, separatorIdx - 1) : s.Substring(1);
                        string value = (separatorIdx > 0) && (separatorIdx + 1 < s.Length) ? s.Substring(separatorIdx + 1) : "";

                        switch (option)
                        {
                            case cSupportProviderOption:
                                mSupportProvider = value;
                                break;
                            case cSupportReasonOption:
                            {
                                int reason;
                                if(int.TryParse(value, out reason))
                                {
                                    // The parsed integer is cast directly to SupportReason, so its
                                    // meaning depends on the enum's numeric values.
                                    mSupportReason = (SupportReason) reason;
                                }
                                break;
                            }
                            case cSilentModeOption:
                            {                    
                                int mode;
                                if (int.TryParse(value, out mode))
                                {
                                    // Only the value 1 turns silent mode on; "-s:0" or any other
                                    // number turns it off, while a non-numeric value leaves the
                                    // previous setting.
                                    mSilentMode = (mode == 1);
                                }
                                break;
                            }
                            case cGuiLanguageOption:
                            {
                                int lng;
                                if(int.TryParse(value, out lng))
                                {
                                    // Only the three listed country codes are accepted; any other
                                    // number leaves CountryCode unchanged, -1 by default.
                                    switch(lng)
                                    {
                                        case (int)Vector.SupportAssistant.CountryCode.Usa: //Englisch
                                        case (int)Vector.SupportAssistant.CountryCode.Germany: //Deutsch
                                        case (int)Vector.SupportAssistant.CountryCode.Japan: //Japanisch
                                            mCountryCode = lng;
                                            break;    
                                    }
                                }
                                break;
                            }
                        }
                    }
                    else if (args.Count() == 1 && s.ToLower().EndsWith(Resources.GlobalStringResources.ReportFileExtension))
                    {
                        // Reached only when this is the single argument and its lower-cased text
                        // ends with the report file extension.
                        mReportName = s;
                    }
                }
            }
        }

        internal string SupportProvider
        {
            get { return mSupportProvider; }
        }

        internal SupportReason SupportReason
        {
            get { return mSupportReason; }
        }

        internal bool SilentMode
        {
            get { return mSilentMode; }
        }

        internal string ReportName
        {
            get { return mReportName; }
        }

        internal int CountryCode
        {
            get { return mCountryCode; }
        }
    }
}
