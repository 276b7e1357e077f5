/*
 * Builds an import-conflict dialog whose choices are the ConflictResolutionType values other than
 * None. The caller must set ImportConflict before the control loads, because the message is filled
 * in from it on Loaded. After the window closes, the caller reads ResolutionType and
 * ApplyToRemaining.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BelveNex.Importing;

namespace BelveNex.SMC.GUI
{
    /// <summary>Lets the user pick how to resolve one import conflict; OK closes the host window with DialogResult true, Cancel with false.</summary>
    public class ConflictUC : UserControl
    {
        private TextBlock m_Message = DialogParts.Message(null);
        private ComboBox m_Resolution = new ComboBox();
        private CheckBox m_ApplyToRemaining = new CheckBox { Content = "Apply to the remaining conflicts of this kind", Margin = new Thickness(0, 5, 0, 0) };

        public ImportConflict ImportConflict { get; set; }

        public ConflictResolutionType ResolutionType
        {
            // The items are boxed enum values, so this cast succeeds; with the current members,
            // the only item is Cancel.
            get { return (ConflictResolutionType)m_Resolution.SelectedItem; }
        }

        public bool ApplyToRemaining
        {
            get { return m_ApplyToRemaining.IsChecked == true; }
        }

        public ConflictUC()
        {
            // None means "ask the user", so it is no answer.
            foreach (ConflictResolutionType Item in Enum.GetValues(typeof(ConflictResolutionType)))
            {
                if (Item != ConflictResolutionType.None)
                {
                    m_Resolution.Items.Add(Item);
                }
            }
            m_Resolution.SelectedIndex = 0;
            // ImportConflict must be non-null by this point, or the handler throws.
            Loaded += (Sender, e) => m_Message.Text = string.Format("An imported item conflicts with an existing item ({0} conflict). Choose how to resolve it:", ImportConflict.ConflictType);
            Content = DialogParts.Layout(new UIElement[] { m_Message, m_Resolution, m_ApplyToRemaining }, DialogParts.CloseButton("OK", true), DialogParts.CloseButton("Cancel", false));
        }
    }
}
