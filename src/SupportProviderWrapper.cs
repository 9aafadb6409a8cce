/*
 * Base wrapper giving default answers for every support-provider query; the versioned subclasses
 * override the virtual members to call a real provider. Initialize stores the start arguments,
 * reason and time that the subclasses later pass to the provider, so it has to run before the form
 * and report calls, and it fixes CountryCode once.
 */
using System;
using System.Collections.Generic;
using Vector.SupportAssistant;


namespace SupportHelper
{
    /// <summary>
    /// Support provider interface wrapper, works as a container and NULL support provider.
    /// 
    /// The CreateSupportProviderWrapper class use this wrapper as return value. If the supportProvider in
    /// the createMethod is NULL, this wrapper behaves like the default support provider without any 
    /// implementation.
    /// </summary>
    internal class SupportProviderWrapper : IDisposable
    {
        // members
        protected string[] mArgs;
        /// <summary>
        /// Default used until Initialize sets the actual reason.
        /// </summary>
        protected SupportReason mSupportReason = SupportReason.UserStart;
        protected DateTime mSupportTime;
        private List<ReportTreeItem> mSupportTreeItems = new List<ReportTreeItem>();

        // properties 
        internal int CountryCode { get; private set; }

        internal bool Initialize(string[] args, SupportReason reason, DateTime supportTime, int forcedCountryCode)
        {
            mArgs = args;
            mSupportReason = reason;
            mSupportTime = supportTime;

            // -1 means no forced code; otherwise the forced code wins over the provider's. The
            // code is read once here, so later provider changes are not seen.
            if (forcedCountryCode != -1)
            {
                CountryCode = forcedCountryCode;
            }
            else
            {
                CountryCode = ProviderCountryCode;
            }

            return true;
        }

        internal event EventHandler SupportTreeItemsAdded;
        /// <summary>
        /// Forwards the provider's event with the provider as sender; subclasses subscribe this
        /// handler to their provider in their constructors.
        /// </summary>
        protected void mSupportProvider_SupportTreeItemsAdded(object sender, EventArgs e)
        {
            if (SupportTreeItemsAdded != null)
                SupportTreeItemsAdded(sender, e);
        }
        
        protected virtual int ProviderCountryCode
        {
            get { return (int)Vector.SupportAssistant.CountryCode.Usa; }
        }

        internal virtual string ProductInfo
        {
            get { return "-"; }
        }

        internal virtual string ProductDetails
        {
            get { return "-"; }
        }

        internal virtual string ProductShortName
        {
            get { return "-"; } 
        }

        internal virtual IList<ReportTreeItem> SupportTreeItems
        {
            // Both item lists return one shared list, which stays empty in this base class.
            get { return mSupportTreeItems; }
        }

        internal virtual IList<ReportTreeItem> InternalSupportTreeItems
        {
            get { return mSupportTreeItems; }
        }

        internal virtual bool GetSpecificSubsidiaries(ref IDictionary<string, string> subsidiaries, ref string defaultSubsidiary)
        {
            return false;
        }

        /// <summary>
        /// Returns true so showing the form goes ahead.
        /// </summary>
        internal virtual bool PreShowSupportForm()
        {
            return true;
        }

        internal virtual bool CreateSupportReport(string supportDir)
        {
            return true;
        }

        internal virtual bool OpenSupportReport(string supportDir)
        {
            // default is: support requested by product = false
            return false;
        }

        public virtual void Dispose()
        { 
        }
    }
}
