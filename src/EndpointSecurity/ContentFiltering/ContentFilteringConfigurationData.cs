using System.Collections.Generic;

namespace EndpointSecurity.ContentFiltering
{
    /// <summary>
    /// Default lists of the content filter.
    /// </summary>
    internal static class ContentFilteringConfigurationData
    {
        /// <summary>
        /// The file extensions that the content shield treats as dangerous.
        /// </summary>
        public static IList<string> getContentShieldExtensionList()
        {
            return new List<string>(new string[] { "exe", "com", "bat", "cmd", "pif", "scr", "vbs", "js", "wsf", "hta" });
        }
    }
}
