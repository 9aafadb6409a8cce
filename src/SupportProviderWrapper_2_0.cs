/*
 * Adapts an ISupportProvider2 to the SupportProviderWrapper interface with the same fallback
 * pattern as the ISupportProvider wrapper: each provider call runs inside try/catch, and an
 * exception yields "-" for texts, the USA code, null item lists, false for subsidiaries or true
 * for the form and report-creation steps. OpenSupportReport is not overridden, so for this
 * provider it returns the base value false. The constructor forwards the provider's
 * SupportTreeItemsAdded event, and Dispose releases the provider.
 */
using System;
using System.Collections.Generic;
using Vector.SupportAssistant;

namespace SupportHelper
{
    /// <summary>
    /// v1.1 support provider interface wrapper
    /// </summary>
    internal class SupportProviderWrapper_2_0 : SupportProviderWrapper
    {
        private ISupportProvider2 mSupportProvider;
        
        internal SupportProviderWrapper_2_0(ISupportProvider2 supportProvider)
        {
            mSupportProvider = supportProvider;
            // A null provider throws here; the handler re-raises the event through the base
            // class's SupportTreeItemsAdded.
            mSupportProvider.SupportTreeItemsAdded += new EventHandler(mSupportProvider_SupportTreeItemsAdded);
        }

        public override void Dispose()
        {
            // The wrapper disposes the provider it was given.
            if (mSupportProvider != null)
                mSupportProvider.Dispose();

            base.Dispose();
        }

        protected override int ProviderCountryCode
        {
            get
            {
                int reportedCountryCode = (int)Vector.SupportAssistant.CountryCode.Usa;
                try
                {
                    // The provider's code is read once, during Initialize, unless a forced code
                    // was given.
                    reportedCountryCode = mSupportProvider.CountryCode;
                }
                catch (Exception)
                { }

                return reportedCountryCode;
            } 
        }

        internal override string ProductInfo
        {
            get
            {
                // The fallback text matches the base class default "-".
                string productInfo = "-";
                try
                { productInfo = mSupportProvider.ProductInfo; }
                catch (Exception)
                { }

                return productInfo;
            }
        }

        internal override string ProductDetails
        {
            get
            {
                string productDetails = "-";
                try
                { productDetails = mSupportProvider.ProductDetails; }
                catch (Exception)
                { }

                return productDetails;
            }
        }

        internal override string ProductShortName
        {
            get
            {
                string productShortName = "-";
                try
                { productShortName = mSupportProvider.ProductShortName; }
                catch (Exception)
                { }

                return productShortName;
            }
        }

        internal override IList<ReportTreeItem> SupportTreeItems
        {
            get
            {
                IList<ReportTreeItem> supportTreeItems = null;
                // Returns null, not the base class's empty list, when the provider throws.
                try
                { supportTreeItems = mSupportProvider.SupportTreeItems; }
                catch (Exception)
                { }

                return supportTreeItems;
            }
        }

        internal override IList<ReportTreeItem> InternalSupportTreeItems
        {
            get
            {
                IList<ReportTreeItem> supportTreeItems = null;
                // Same null fallback for the internal item list.
                try
                { supportTreeItems = mSupportProvider.InternalSupportTreeItems; }
                catch (Exception)
                { }

                return supportTreeItems;
            }
        }

        internal override bool GetSpecificSubsidiaries(ref IDictionary<string, string> subsidiaries, ref string defaultSubsidiary)
        {
            bool retval = false;
            try
            {
                // Values the provider assigned to the ref arguments before an exception are kept,
                // while the result becomes false.
                retval = mSupportProvider.GetSpecificSubsidiaries(ref subsidiaries, ref defaultSubsidiary);
            }
            catch (Exception)
            {
                retval = false;
            }

            return retval;
        }

        internal override bool PreShowSupportForm()
        {
            bool retval = true;
            try
            {
                // Uses the arguments, reason and time stored by Initialize, so Initialize has to
                // be called first.
                retval = mSupportProvider.PreShowSupportForm(mArgs, mSupportReason, mSupportTime);
            }
            catch (Exception)
            {
                retval = true;
            }

            return retval;
        }
        
        /// <summary>
        /// creates _BeforeSend_ support files, hooking in via ISupportProvider to allow extra file creation
        /// </summary>
        /// <param name="supportDir">The directory where support files shall be generated</param>
        /// <returns>true : success  false : failed</returns>
        internal override bool CreateSupportReport(string supportDir)
        {
            bool retVal = false;
            try
            {
                retVal = mSupportProvider.CreateSupportReport(supportDir, mSupportReason, mSupportTime);
            }
            catch (Exception)
            {
                // An exception is treated like a successful call and returns true.
                retVal = true;
            }

            return retVal;
        }
    }
}
