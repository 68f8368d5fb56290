using System;
using System.Windows;

namespace RentaZa.DAQami.Controls
{
	/// <summary>
	/// Asks the subscribers of a channel container whether the dragged data may be dropped on it.
	/// The effect stays None unless a subscriber accepts the data.
	/// </summary>
	public class QueryCanDropEventArgs : EventArgs
	{
		public QueryCanDropEventArgs(object data)
		{
			Data = data;
			Effects = DragDropEffects.None;
		}

		public object Data { get; private set; }

		public DragDropEffects Effects { get; set; }

		public bool Handled { get; set; }
	}
}
