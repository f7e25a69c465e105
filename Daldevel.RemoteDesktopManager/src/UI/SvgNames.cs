/*
 * Names the images that ImageResources.GetSvgLargeImage can be asked for.
 */
namespace Daldevel.RemoteDesktopManager.UI
{
    public enum SvgNames
    {
        OnePassword
    }
}
