namespace Galvero.MelraLix.BootstrapperInstallerApp
{
    /// <summary>
    /// Windows Installer exit codes that the bundle hands to Engine.Quit.
    /// </summary>
    public enum MsiExitCode
    {
        SUCCESS = 0,
        INSTALL_USEREXIT = 1602,
        PRODUCT_UNINSTALLED = 1614
    }
}
