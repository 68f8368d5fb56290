/*
 * Returns the live SelectedItems list of a ListBox or MultiSelector, which MultiItemNumericTextBox
 * enumerates to build one binding per selected item; a null selector gives null and any other
 * Selector type throws.
 */
using System;
using System.Collections;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RentaZa.DAQami.Controls {
    public static class MultiItemUtils {
        public static IList GetSelectedItems(Selector selector) {
            switch (selector) {
                case null:
                    return null;
                case ListBox listBox:
                    return listBox.SelectedItems;
                case MultiSelector multiSelector:
                    return multiSelector.SelectedItems;
                default:
                    throw new InvalidOperationException("Unsupported selector type");
            }
        }
    }
}
