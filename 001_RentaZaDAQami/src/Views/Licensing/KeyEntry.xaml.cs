/*
 * Handles entry of a key split across five text boxes. Typing five characters into a box moves
 * focus to the next one. Text pasted into the first box or read from the clipboard goes whole to
 * the view model's SetKey. The paste button trims the clipboard text and shows a warning when
 * SetKey rejects it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RentaZa.DAQami.Controls;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.ViewModels.LicensingViewModels;

namespace RentaZa.DAQami.Views.Licensing
{
    /// <summary>
    /// Interaction logic for KeyEntry.xaml
    /// </summary>
    public partial class KeyEntry
    {
        private KeyEntryViewModel ViewModel
        {
            // A direct cast, so a DataContext of any other type throws when a handler uses it.
            get { return (KeyEntryViewModel) DataContext; }
        }

        /// <summary>
        /// The order of this array defines the order in which focus moves between the boxes.
        /// </summary>
        private readonly IList<TextBox> TextEntry;
        
        public KeyEntry()
        {
            InitializeComponent();
            TextEntry = new[] {TextEntry0, TextEntry1, TextEntry2, TextEntry3, TextEntry4};
            // Only the first box gets the paste handler, so only pastes there are routed to SetKey
            // as a whole key.
            DataObject.AddPastingHandler(TextEntry0, OnPaste);
        }

        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            var dataObject = e.DataObject;
            if (dataObject.GetDataPresent(typeof(String)))
            { 
                string data = (String) dataObject.GetData(typeof(String));
                if (data != null)
                {
                    // Handled records whether SetKey accepted the pasted text.
                    e.Handled = ViewModel.SetKey(data);
                }
            }
        }

        /// <summary>
        /// Moves focus to next text entry when 5 characters are entered.
        /// </summary>
        private void OnTextEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            // Switch focus if this text is 5 characters long
            var textBox = (TextBox) sender;
            int currentIndex = TextEntry.IndexOf(textBox);
            // The last box, index 4, never moves focus on, and a sender not in the list gives -1
            // and is ignored. Example: the fifth character typed into box 1 focuses box 2 and
            // selects its text so typing replaces it.
            if (currentIndex < 4 && currentIndex >= 0 && textBox.Text.Length >= 5)
            {
                TextEntry[currentIndex + 1].Focus();
                TextEntry[currentIndex + 1].SelectAll();
            }
        }

        private void OnPasteButtonClick(object sender, RoutedEventArgs e)
        {
            // Clipboard text is trimmed before it is checked, and unlike a paste into the first
            // box, a rejected value shows a warning.
            var text = Clipboard.GetText().Trim();
            if (!ViewModel.SetKey(text))
            {
                DAQamiMessageBox.Show(LocalizedKeyEntry.InvalidPaste, LocalizedLabels.Warning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            e.Handled = true;
        }
    }
}
