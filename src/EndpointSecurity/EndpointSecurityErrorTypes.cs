namespace EndpointSecurity
{
    /// <summary>
    /// The kinds of error the Endpoint Security plug-in notes with the ErrorManager. Each has its
    /// own thresholds in ESErrorConfig and its own text in ErrorManager.ESErrorMessages.
    /// </summary>
    public enum EndpointSecurityErrorTypes
    {
        Download,
        CatalogUpdate,
        InstallSDK,
        UninstallSDK,
        ThirdPartyAV,
        InstallEndointSecurityProtection,
        UninstallEndpointSecurityProtection,
        InstallExchangeProtection,
        UninstallExchangeProtection,
        SignatureUpdate,
        SignatureUpdateExchange,
        ProfileApplication,
        ProfileApplicationExchange,
        PandaAPIOrUnknown
    }
}
