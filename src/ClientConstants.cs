/*
 * Holds the fixed Windows service name as a shared constant.
 */
namespace Watcher247Client.Shared;

public static class ClientConstants
{
    public const string WindowsServiceName = "Watcher247ClientService";
}
