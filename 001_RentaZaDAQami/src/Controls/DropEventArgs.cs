using System;
using System.Windows;

namespace RentaZa.DAQami.Controls
{
	/// <summary>
	/// Raised when data is dropped on a channel container. InsertIndex counts the trace containers
	/// and is -1 when the drop is outside them. A subscriber that takes the data sets Effects.
	/// </summary>
	public class DropEventArgs : EventArgs
	{
		public DropEventArgs(int insertIndex, object data)
		{
			InsertIndex = insertIndex;
			Data = data;
			Effects = DragDropEffects.None;
		}

		public int InsertIndex { get; private set; }

		public object Data { get; private set; }

		public DragDropEffects Effects { get; set; }
	}
}
