using Vector.SupportAssistant;

namespace SupportHelper
{
    /// <summary>
    /// Support provider interface wrapper factory class. Supports version 1.0 and 1.1. Please use the 
    /// implementation for version 1.0 if the implmentation for version 1.1 and other version have newer
    /// traits.
    /// </summary>
    class SupportProviderWrapperFactory
    {
        internal static SupportProviderWrapper CreateSupportProviderWrapper(ISupportProvider supportProvider)
        {
            return new SupportProviderWrapper_1_1(supportProvider);
        }

        internal static SupportProviderWrapper CreateSupportProviderWrapper(ISupportProvider2 supportProvider)
        {
            return new SupportProviderWrapper_2_0(supportProvider);
        }
        internal static SupportProviderWrapper CreateSupportProviderWrapper()
        {
            return new SupportProviderWrapper();
        }
    }
}
