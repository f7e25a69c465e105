using System;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.UI
{
    /// <summary>
    /// A modal dialog of stacked rows over its response buttons (OK and Cancel unless the
    /// dialog asks for others).
    /// </summary>
    public class BaseDialog : Gtk.Dialog
    {
        public BaseDialog(string title, bool okCancel = true)
        {
            Title = title;
            Modal = true;
            BorderWidth = 8;
            ContentArea.Spacing = 4;
            if (okCancel)
            {
                AddButton(UIResources.btnCancel, Gtk.ResponseType.Cancel);
                AddButton(UIResources.btnOK, Gtk.ResponseType.Ok);
                DefaultResponse = Gtk.ResponseType.Ok;
            }
        }

        public Gtk.Label AddText(string text)
        {
            return AddRow(new Gtk.Label(text) { UseUnderline = false, Xalign = 0, Selectable = true, LineWrap = true });
        }

        public Gtk.CheckButton AddCheck(string label, bool active = false)
        {
            return AddRow(new Gtk.CheckButton(label) { Active = active });
        }

        /// <summary>
        /// Adds the widget under its label, when there is one.
        /// </summary>
        public T AddRow<T>(T widget, string label = null) where T : Gtk.Widget
        {
            if (label != null)
            {
                ContentArea.PackStart(new Gtk.Label(label) { UseUnderline = false, Xalign = 0 }, false, false, 0);
            }

            ContentArea.PackStart(widget, false, false, 0);
            return widget;
        }

        public Gtk.Entry AddEntry(string label, string text, bool secret = false)
        {
            return AddRow(new Gtk.Entry { Text = text ?? string.Empty, Visibility = !secret, ActivatesDefault = true }, label);
        }

        public T Execute<T>(Func<DialogResult, T> read)
        {
            return Execute(this, read);
        }

        /// <summary>
        /// Shows the dialog, waits for its response, and hands the mapped result to read while the
        /// widgets still hold what the user entered. The dialog is destroyed afterwards.
        /// </summary>
        public static T Execute<T>(Gtk.Dialog dialog, Func<DialogResult, T> read)
        {
            try
            {
                dialog.ShowAll();
                return read(ToDialogResult((Gtk.ResponseType)dialog.Run()));
            }
            finally
            {
                dialog.Destroy();
            }
        }

        /// <summary>
        /// OK, Yes and No map to themselves; closing the window or any other response is Cancel.
        /// </summary>
        public static DialogResult ToDialogResult(Gtk.ResponseType response)
        {
            switch (response)
            {
                case Gtk.ResponseType.Ok:
                    return DialogResult.OK;
                case Gtk.ResponseType.Yes:
                    return DialogResult.Yes;
                case Gtk.ResponseType.No:
                    return DialogResult.No;
                default:
                    return DialogResult.Cancel;
            }
        }
    }
}
