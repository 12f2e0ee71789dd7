/*
 * Binds ModifySpecialList to the dangerous-extension inclusion, exclusion and user-inclusion paths
 * and to the content-shield extension list.
 */
namespace EndpointSecurity.ContentFiltering
{
    internal class ModifyExtensionList : ModifySpecialList    
    {
        public ModifyExtensionList() :
            base("DangerousExtensions/Inclusions", "DangerousExtensions/Exclusions", "DangerousExtensions/UserInclusions", ContentFilteringConfigurationData.getContentShieldExtensionList())
            { }
    }
}
