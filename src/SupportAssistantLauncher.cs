using System;
using System.Windows.Forms;
using System.IO;
using Vector.CommonUtilities;
using Vector.SupportAssistant;

namespace SupportHelper
{
    class SupportAssistantLauncher
    {
        private DateTime mSupportTime = DateTime.Now;  // actual used report time
        private SupportReason mReason = SupportReason.ManualStart;   // use manual start as default value
        private string mProviderAssembly;     // the provider assembly to load
        private bool mSilentMode;             // if silent mode then no GUI is shown
        private string mReportName;           // the report to load
        private string[] mArgs;               // all command line parameters
        private int mForcedCountryCode = -1;  // if value >= 0 then this country code is used for language determination

		internal SupportAssistantLauncher(string[] args)
        {
            CommandArgParser argParser = new CommandArgParser(args);
            mReason = argParser.SupportReason;
            mProviderAssembly = argParser.SupportProvider;
            mSilentMode = argParser.SilentMode;
            mReportName = argParser.ReportName;
            mForcedCountryCode = argParser.CountryCode;
            mArgs = args;
        }

        internal void Execute()
        {
            try
            {
                bool applicationMode = false;

                string iniPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                iniPath = Path.Combine(iniPath, "Vector", "SupportAssistant");
                DirectoryAndFiles.SupportAssistantIni = Path.Combine(iniPath, "SupportAssistant.ini");
                SupportProviderWrapper providerWrapper = ReportGenerator.Instance.LoadSupportProvider(mProviderAssembly);

                providerWrapper.Initialize(mArgs, mReason, mSupportTime, mForcedCountryCode);
                if (!mSilentMode)
                {  // GUI mode
                    SetUICulture(providerWrapper.CountryCode);
                    // Enabling Windows XP visual effects before any controls are created
                    Application.EnableVisualStyles();
                    // Setting text rendering to default
                    Application.SetCompatibleTextRenderingDefault(false);

                    // check for application mode
                    if (string.IsNullOrEmpty(mReportName))
                    {
                        applicationMode = (IniFileHelper.GetIniInt("System",
                            "SupportAssistantTestBenchMode", 0,
                            DirectoryAndFiles.SupportAssistantIni) == 1);
                    }

                    if (!applicationMode && !providerWrapper.PreShowSupportForm())
                    {
                        return; // PreShowSupportForm indicates by false result value that SA should not be started 
                    }
                }

                SupportController mainController = new SupportController(providerWrapper.CountryCode, mProviderAssembly, mReason, mSupportTime, mSilentMode);
                if (mainController != null && mainController.ReportAvailable)
                {
                    if (!mSilentMode)
                    {  // GUI mode
                        if (!string.IsNullOrEmpty(mReportName))
                        {
                            mainController.LoadReport(mReportName);
                        }
                        Application.Run(new SupportForm(ref mainController, mProviderAssembly, mReason, mSupportTime, applicationMode));
                    }
                    else
                    { 
                        // silent mode
                        try
                        {
                            // wait short time to get groupitem calculation thread ready
                            if (SupportController.ExtraItemAdded.WaitOne(5000))
                            {
                                // if yes update report for customer files
                                mainController.UpdateReport(null);
                            }
                            string messageFolder = IniFileHelper.GetIniString("System", "OutputFolder", "", DirectoryAndFiles.SupportAssistantIni);
                            if (!Util.DirectoryHasPermission(messageFolder))
                            {
                                // if custom output folder is not existing or does not have write access due to low privilege process (e.g. Protected Mode)
                                // store in desktop folder
                                messageFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                            }
                            string fileName = Path.Combine(messageFolder, mainController.ReportName);
                            mainController.ProblemDescription = "automatically created";
                            mainController.ContactData = "";
                            mainController.UpdateCustomerInfoAndCreateZipFile(fileName);
                        }
                        catch
                        { 
                            // no messageboxes if silent mode is used
                        }
                    }
                }
                else
                {
                    if (!mSilentMode)
                    {  // GUI mode
                        ErrorMessage.ShowFatalErrorMessage();
                    }
                }
            }
            catch (Exception ex)
            {
                if (!mSilentMode)
                {  // GUI mode
                    ErrorMessage.ShowFatalErrorMessage(ex.Message);
                }
            }
            finally
            { 
                // cleanup since Dispose is not uique called by .Net garbage collector
                ReportGenerator.Instance.Dispose();
            }
        }
 
        /// <summary>
        /// Setting the UI language
        /// </summary>
        private static void SetUICulture(int countryCode)
        {
            Vector.SupportAssistant.CountryCode ccode = (Vector.SupportAssistant.CountryCode)countryCode;
            System.Globalization.CultureInfo ci = null;
            switch (ccode)
            {
                case Vector.SupportAssistant.CountryCode.Usa:
                    {
                        ci = new System.Globalization.CultureInfo("en-US");
                        break;
                    }
                case Vector.SupportAssistant.CountryCode.Germany:
                    {
                        ci = new System.Globalization.CultureInfo("de-DE");
                        break;
                    }
                case Vector.SupportAssistant.CountryCode.Japan:
                    {
                        ci = new System.Globalization.CultureInfo("ja-JP");
                        break;
                    }
                default:
                    {
                        ci = new System.Globalization.CultureInfo("en-US");
                        break;
                    }
            }
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
        }
    }
}
