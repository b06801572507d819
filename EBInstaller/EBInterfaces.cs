namespace EBInstaller
{
    /// <summary>The product interface an installation is for; stored with the installation info.</summary>
    public enum EBInterfaces
    {
        Database
    }

    /// <summary>Installation states reported to the licence server.</summary>
    public enum InstallStatus
    {
        InstalledSuccessfully,
        Repair,
        Uninstalled
    }
}
