// Stand-in of the provider contract (assembly Vector.SupportProvider): the provider interfaces.
using System;
using System.Collections.Generic;

namespace Vector.SupportAssistant
{
    /// <summary>
    /// Why the support report is made; "-r:N" selects one by its value.
    /// </summary>
    public enum SupportReason
    {
        UserStart,
        ManualStart,
        GeneralCaseCreation
    }

    /// <summary>
    /// The country codes that select the GUI language.
    /// </summary>
    public enum CountryCode
    {
        Usa = 1,
        Germany = 49,
        Japan = 81
    }

    /// <summary>
    /// Version 1.1 of the provider contract; it can also open a report made by the provider.
    /// </summary>
    public interface ISupportProvider : IDisposable
    {
        int CountryCode { get; }
        string ProductInfo { get; }
        string ProductDetails { get; }
        string ProductShortName { get; }
        IList<ReportTreeItem> SupportTreeItems { get; }
        IList<ReportTreeItem> InternalSupportTreeItems { get; }

        bool GetSpecificSubsidiaries(ref IDictionary<string, string> subsidiaries, ref string defaultSubsidiary);
        bool PreShowSupportForm(string[] args, SupportReason reason, DateTime supportTime);
        bool CreateSupportReport(string supportDir, SupportReason reason, DateTime supportTime);
        bool OpenSupportReport(string supportDir, SupportReason reason, DateTime supportTime);

        event EventHandler SupportTreeItemsAdded;
    }

    /// <summary>
    /// Version 2.0 of the provider contract.
    /// </summary>
    public interface ISupportProvider2 : IDisposable
    {
        int CountryCode { get; }
        string ProductInfo { get; }
        string ProductDetails { get; }
        string ProductShortName { get; }
        IList<ReportTreeItem> SupportTreeItems { get; }
        IList<ReportTreeItem> InternalSupportTreeItems { get; }

        bool GetSpecificSubsidiaries(ref IDictionary<string, string> subsidiaries, ref string defaultSubsidiary);
        bool PreShowSupportForm(string[] args, SupportReason reason, DateTime supportTime);
        bool CreateSupportReport(string supportDir, SupportReason reason, DateTime supportTime);

        event EventHandler SupportTreeItemsAdded;
    }
}
