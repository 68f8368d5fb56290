/*
 * Combines the ComboBox and TextBox from its template so the user can type an entry that is not in
 * the list. Picking CustomPlaceholderItem and closing the dropdown swaps in an empty, focused text
 * box. When that box loses focus, non-blank text is raised as the bubbling CustomEntryCompleted
 * event; a handler's Result becomes SelectedItem, otherwise the item chosen before the placeholder
 * is restored. SelectionChanged records that earlier item when the placeholder is picked.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RentaZa.DAQami.Controls
{
	[TemplatePart(Name = "PART_ComboBox", Type = typeof(System.Windows.Controls.ComboBox))]
	[TemplatePart(Name = "PART_TextBox", Type = typeof(System.Windows.Controls.TextBox))]
	public class CustomEntryComboBox : Control
	{
		static CustomEntryComboBox()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomEntryComboBox), new FrameworkPropertyMetadata(typeof(CustomEntryComboBox)));
		}

		public CustomEntryComboBox() : base()
		{
			// The control itself is skipped by Tab, so keyboard focus lands on the inner combo or
			// text box.
			IsTabStop = false;
		}

		/// <summary>
		/// The template must provide both parts, since the casts are followed directly by handler
		/// hookups on them.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			_comboBox = (ComboBox)GetTemplateChild("PART_ComboBox");
			_comboBox.DropDownClosed += new EventHandler(OnComboBoxDropDownClosed);
			_comboBox.SelectionChanged += new SelectionChangedEventHandler(OnComboBoxSelectionChanged);

			_textBox = (TextBox)GetTemplateChild("PART_TextBox");
			_textBox.KeyDown += new KeyEventHandler(OnTextBoxKeyDown);
			_textBox.LostFocus += new RoutedEventHandler(OnTextBoxLostFocus);
		}

		ComboBox _comboBox;
		TextBox _textBox;
		/// <summary>
		/// The selection that was replaced by the placeholder, restored when no custom entry is
		/// accepted.
		/// </summary>
		object _previousSelectedItem;

		public event RoutedEventHandler CustomEntryCompleted
		{
			add { this.AddHandler(CustomEntryCompletedEvent, value); }
			remove { this.RemoveHandler(CustomEntryCompletedEvent, value); }
		}

		/// <summary>
		/// Bubbles, so any ancestor can turn the typed text into an item by setting Result.
		/// </summary>
		public static readonly RoutedEvent CustomEntryCompletedEvent = EventManager.RegisterRoutedEvent
		(
			"CustomEntryCompleted",
			RoutingStrategy.Bubble,
			typeof(RoutedEventHandler),
			typeof(CustomEntryComboBox)
		);

		public static DependencyProperty CustomPlaceholderItemProperty = DependencyProperty.Register
		(
			"CustomPlaceholderItem",
			typeof(object),
			typeof(CustomEntryComboBox)
		);

		public object CustomPlaceholderItem
		{
			get { return this.GetValue(CustomPlaceholderItemProperty); }
			set
			{
				this.SetValue(CustomPlaceholderItemProperty, value);
			}
		}

		/// <summary>
		/// Blank or whitespace-only text, such as "  ", restores the previous item without raising
		/// the event. Text such as "Foo" is raised, and if no handler sets Result the previous item
		/// is restored as well.
		/// </summary>
		private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
		{
			var customText = _textBox.Text;

			if (!string.IsNullOrWhiteSpace(customText))
			{
				var customArgs = new CustomEntryCompletedEventArgs(customText, CustomEntryCompletedEvent);
				this.RaiseEvent(customArgs);

				var newItem = customArgs.Result;
				if (newItem != null)
				{
					SelectedItem = newItem;
				}
				else
				{
					SelectedItem = _previousSelectedItem;
				}
			} else
			{
				SelectedItem = _previousSelectedItem;
			}

			_textBox.Visibility = Visibility.Hidden;
			_comboBox.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Return only swaps the text box back to the combo box; the entry itself is completed in
		/// the LostFocus handler.
		/// </summary>
		private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				e.Handled = true;

				_textBox.Visibility = Visibility.Hidden;
				_comboBox.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Records the replaced item only when the placeholder was just added, matched by
		/// reference. If nothing was removed, the earlier remembered item is kept.
		/// </summary>
		private void OnComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems != null && e.AddedItems.Count > 0 && e.AddedItems[0] == CustomPlaceholderItem)
			{
				if (e.RemovedItems != null && e.RemovedItems.Count > 0)
				{
					_previousSelectedItem = e.RemovedItems[0];
				}
			}
		}

		private void OnComboBoxDropDownClosed(object sender, EventArgs e)
		{
			// The text is cleared so an earlier custom entry does not reappear, and focus moves to
			// the box so typing goes straight into it.
			if (_comboBox.SelectedItem == CustomPlaceholderItem)
			{
				_textBox.Text = "";
				_textBox.Visibility = Visibility.Visible;
				_comboBox.Visibility = Visibility.Hidden;

				_textBox.Focus();
			}
		}

		/// <summary>
		/// The default comes from TextBox.MaxLength, whose value of 0 means no length limit.
		/// </summary>
		public static readonly DependencyProperty MaxCustomEntryLengthProperty = DependencyProperty.Register
		(
			"MaxCustomEntryLength",
			typeof(int),
			typeof(CustomEntryComboBox),
			new FrameworkPropertyMetadata(TextBox.MaxLengthProperty.DefaultMetadata.DefaultValue)
		);

		public int MaxCustomEntryLength
		{
			get { return (int)GetValue(MaxCustomEntryLengthProperty); }
			set { SetValue(MaxCustomEntryLengthProperty, value); }
		}

		public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register
		(
			"ItemsSource",
			typeof(IList),
			typeof(CustomEntryComboBox)
		);

		public IList ItemsSource
		{
			get { return (IList)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register
		(
			"SelectedItem",
			typeof(object),
			typeof(CustomEntryComboBox)
		);

		public object SelectedItem
		{
			get { return GetValue(SelectedItemProperty); }
			set { SetValue(SelectedItemProperty, value);}
		}
	}
}
