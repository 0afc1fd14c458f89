namespace serverapp.Handler
{
    /// <summary>
    /// Installation facts kept in the registry: the agent's GUID, when the settings were saved,
    /// whether an upgrade waits for a save, and the reboot that applies the settings.
    /// </summary>
    public interface IAssemblyInfoRequestHandler
    {
        string SetGuid();
        bool CheckInstallationDate();
        void SetInstallationDate();
        void ProcessRebootAction();
        bool isUpgrade();
    }
}
