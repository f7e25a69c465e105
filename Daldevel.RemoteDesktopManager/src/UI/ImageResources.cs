namespace Daldevel.RemoteDesktopManager.UI
{
    /// <summary>
    /// The images the dialogs show. Every name gives a blank, transparent placeholder.
    /// </summary>
    public static class ImageResources
    {
        public static Gdk.Pixbuf GetSvgLargeImage(SvgNames name)
        {
            var image = new Gdk.Pixbuf(Gdk.Colorspace.Rgb, true, 8, 48, 48);
            image.Fill(0);
            return image;
        }
    }
}
