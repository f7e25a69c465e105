using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.UI
{
    /// <summary>
    /// Lists choices as radio buttons, or as check boxes when several may be chosen.
    /// </summary>
    public class ChoiceDialog : BaseDialog
    {
        public ChoiceDialog(string title, string[] choices, bool multiple, Func<int, bool> isChosen = null)
            : base(title)
        {
            Gtk.RadioButton group = null;
            for (var i = 0; i < choices.Length; i++)
            {
                Gtk.ToggleButton button = multiple
                    ? new Gtk.CheckButton(choices[i])
                    : (group = new Gtk.RadioButton(group, choices[i]));
                button.UseUnderline = false;
                button.Active = isChosen?.Invoke(i) ?? false;
                Choices.Add(AddRow(button));
            }
        }

        public List<Gtk.ToggleButton> Choices { get; } = new List<Gtk.ToggleButton>();

        /// <summary>
        /// The indexes of the active choices.
        /// </summary>
        public int[] Chosen => Enumerable.Range(0, Choices.Count).Where(i => Choices[i].Active).ToArray();
    }
}
