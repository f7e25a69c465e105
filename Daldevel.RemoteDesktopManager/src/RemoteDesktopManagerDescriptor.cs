/*
 * Describes this application to the ApplicationDescriptor base with a fixed name and application
 * type.
 */
namespace Daldevel.RemoteDesktopManager
{
    public class RemoteDesktopManagerDescriptor : ApplicationDescriptor
    {
        public override string ApplicationName => "Daldevel Remote Desktop Manager";

        public override ApplicationType ApplicationType => ApplicationType.RemoteDesktopManager;
    }
}
