namespace EndpointSecurity
{
    /// <summary>
    /// The installation state of the Endpoint Security product on this machine, kept in AV1Config.
    /// </summary>
    public enum EndpointSecurityInstallationStatus
    {
        Unknown,
        NotInstalled,
        Installing,
        Installed,
        InstallationFailed,
        Uninstalling,
        UninstallationFailed
    }
}
