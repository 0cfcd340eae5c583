/*
 * Loads the dialog's XAML. When a channel name box loses focus, it copies the box's text into the
 * view model's Channels entry for that channel type.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Datasuite.ViewModels.Dialogs;
using MitaTix.Shared.Entities.Channel;

namespace Datasuite.Views.Dialogs
{
    public partial class EditCustomChannelDialog
    {
        public EditCustomChannelDialog()
        {
            InitializeComponent();
        }

        // A dictionary entry is read-only, so an edited name is written back through the indexer.
        private void Name_LostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = (TextBox)sender;
            var channel = (KeyValuePair<ChannelType, string>)textBox.DataContext;
            // Only a changed name is written, so leaving an untouched box does not touch Channels.
            if (channel.Value != textBox.Text)
            {
                ((EditCustomChannelViewModel)DataContext).Channels[channel.Key] = textBox.Text;
            }
        }
    }
}
