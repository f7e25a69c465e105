namespace Daldevel.RemoteDesktopManager.UI
{
    /// <summary>
    /// Asks for one value, a password or a one-time code, with a "remember" box where asked.
    /// </summary>
    public class PromptDialog : BaseDialog
    {
        public PromptDialog(string title, string label, bool secret, bool rememberVisible = false)
            : base(title)
        {
            Value = AddEntry(label, null, secret);
            Remember = AddCheck(Properties.UIResources.lblRememberThisDevice);
            Remember.NoShowAll = !rememberVisible;
        }

        public Gtk.Entry Value { get; }

        public Gtk.CheckButton Remember { get; }
    }
}
