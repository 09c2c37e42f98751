using System;

namespace WebPostInstall
{
    /// <summary>
    /// Configures an instance's web apps without the wizard.
    /// </summary>
    public interface IWPISilentConfig
    {
        String Port { get; set; }

        Boolean Configure(String WebServerName, String instanceName, String computerName, String UserName, String userPass, String DomainName, String port);
    }
}
