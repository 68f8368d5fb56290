using System;

namespace RentaZa.DAQami.Controls
{
	/// <summary>
	/// Raised when dragged data leaves a channel container.
	/// </summary>
	public class DragLeaveEventArgs : EventArgs
	{
		public DragLeaveEventArgs(object data)
		{
			Data = data;
		}

		public object Data { get; private set; }
	}
}
