/*
 * Holds one channel's samples, plus per-sample timestamps when IsIrregularTiming, in
 * fixed-capacity circular buffers that readers query under a reader/writer lock. Producers call
 * AddData, which queues each batch as a DataContainer. A long-running task drains that queue in
 * groups, drops old points or skips new ones to stay within MaxAvailableCount (and the time window
 * for irregular timing), then updates Min/Max and raises the range-changed event.
 * UnsafeStartIndexOffset counts every point dropped, so absolute index = offset + buffer position.
 * StartAddingData must come before AddData, and StopAddingData drains the queue, waits for the
 * task and rethrows any failure it captured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Service;
using RentaZa.DAQami.Shared;
using RentaZa.DAQami.Shared.Collections;
using NationalInstruments;
using NationalInstruments.Controls;
using System.Runtime.ExceptionServices;

namespace RentaZa.DAQami.ViewModels.ChannelModels.Data
{
	public class ChannelData : ChannelDataBase, IDisposable
	{
		#region Class Members

		/// <summary>
		/// Upper limit on how many queued containers are merged into one write-locked update.
		/// </summary>
		private const int MAX_DATA_ITEMS_TAKE = 25;
		/// <summary>
		/// Shared empty buffer used before StartAddingData and after Clear, so reads see a count of
		/// zero instead of a null buffer.
		/// </summary>
		private static readonly CircularBuffer<double> NO_CAPAICTY_BUFFER = new CircularBuffer<double>(0);
		private const int DATA_TO_ADD_CAPACITY = 25;

		private CircularBuffer<double> _data = NO_CAPAICTY_BUFFER;
		private BlockingCollectionSlim<DataContainer> _dataToAdd;
		/// <summary>
		/// Failure captured by the background task; AddData and StopAddingData rethrow it with its
		/// original stack trace.
		/// </summary>
		private ExceptionDispatchInfo _addDataThreadException;
		private bool _addingData;
		private Task _addDataTask;
		/// <summary>
		/// Guards _data, _timeStamps and UnsafeStartIndexOffset; the Unsafe members assume the
		/// caller already holds it.
		/// </summary>
		private readonly ReaderWriterLockSlim _dataLock = new ReaderWriterLockSlim();

		/// <summary>
		/// Filled only for irregular timing and kept index-aligned with _data, so both always evict
		/// the same count.
		/// </summary>
		private CircularBuffer<double> _timeStamps = NO_CAPAICTY_BUFFER;

		/// <summary>
		/// NaN means nothing has been seen yet; UpdateMinMax replaces a NaN bound with the first
		/// value.
		/// </summary>
		private double _min = Double.NaN;
		private double _max = Double.NaN;
		#endregion

		#region Construction/Deconstruction

		public ChannelData()
		{
		}

		private void AddDataThread()
		{
			try
			{
				_addDataThreadException = null;
				DataContainer container;
				var dataItems = new List<DataContainer>();

				// Keeps running until adding is completed and the queue is drained, so items
				// queued before StopAddingData are still stored.
				while (!_dataToAdd.IsAddingCompleted || !_dataToAdd.IsEmpty)
				{
					if (!_dataToAdd.TryTakeWait(out container))
						return;
					dataItems.Add(container);

					// Grabs whatever is already queued without blocking, so a burst of small
					// batches costs one lock and one range-changed event.
					while (dataItems.Count < MAX_DATA_ITEMS_TAKE && _dataToAdd.TryTakeNoWait(out container))
						dataItems.Add(container);

					// Update the properties, figuring out the next start index at the same time
					WriteLock(() =>
						{
							int countToRemove;
							int skipCount;
							GetRemovalAndSkipCount(dataItems, out countToRemove, out skipCount);
							AddAndRemoveItems(dataItems, countToRemove, skipCount);
						});
					// Min/Max are updated outside the lock; they only ever widen and so cover
					// everything added since Clear, including evicted points.
					foreach (var item in dataItems)
						UpdateMinMax(item.Data);

                    RaiseAvailableDataRangeChanged(false);
                    dataItems.Clear();
				}
            }
			catch (Exception ex)
			{
				_addDataThreadException = ExceptionDispatchInfo.Capture(ex);
			}
		}

		/// <summary>
		/// Requires countToRemove &lt;= _data.Count. Both removed and skipped points advance
		/// UnsafeStartIndexOffset, so a stored point keeps its absolute index. Example: offset 0
		/// and 1000 stored with capacity 1000; adding 200 removes 200, offset becomes 200, and the
		/// newest point is absolute 1199.
		/// </summary>
		private void AddAndRemoveItems(List<DataContainer> dataItems, int countToRemove, int skipCount)
		{
			if (countToRemove > _data.Count)
				throw new InvalidOperationException("countToRemove cannot be less than _data.Count");

			// removeCount equal to _data.Count means clear, which is fasterrrr
			if (countToRemove == _data.Count)
			{
				_data.Clear();
				if (IsIrregularTiming)
					_timeStamps.Clear();
				UnsafeStartIndexOffset += countToRemove;
			}
			else if (countToRemove > 0)
			{
				_data.DequeueAllThrowAway(countToRemove);
				if (IsIrregularTiming)
					_timeStamps.DequeueAllThrowAway(countToRemove);
				UnsafeStartIndexOffset += countToRemove;
			}

			// Skipped points are the oldest new ones. Example with items of 10, 10, 10 and
			// skipCount 15: the first item is dropped whole, the last 5 of the second are kept,
			// and the third is kept entirely.
			if (skipCount > 0)
			{
				UnsafeStartIndexOffset += skipCount;
				int skipped = 0;
				foreach (var item in dataItems)
				{
					// Skip whole items if we can
					int ourSkipCount = skipCount - skipped;
					if (ourSkipCount > 0)
					{
						if (item.Data.Count < ourSkipCount)
							skipped += item.Data.Count;
						else
						{
							_data.EnqueueAll(item.Data.Skip(ourSkipCount));
							if (IsIrregularTiming)
								_timeStamps.EnqueueAll(item.TimeStamps.Skip(ourSkipCount));
							skipped = skipCount;
						}
					}
					else
					{
						_data.EnqueueAll(item.Data);
						if (IsIrregularTiming)
							_timeStamps.EnqueueAll(item.TimeStamps);
					}
				}
			}
			else
			{
				foreach (var item in dataItems)
				{
					_data.EnqueueAll(item.Data);
					if (IsIrregularTiming)
						_timeStamps.EnqueueAll(item.TimeStamps);
				}
			}
		}

		/// <summary>
		/// Regular timing example with MaxAvailableCount 1000 and 900 stored: adding 300 gives skip
		/// 0 and remove 200; adding 1500 gives skip 500 and removes all 900. Empty containers never
		/// reach here because AddData discards them, so the First/Last calls on timestamps have
		/// data.
		/// </summary>
		private void GetRemovalAndSkipCount(List<DataContainer> dataItems, out int countToRemove, out int skipCount)
		{
			var totalPointsToAdd = dataItems.Sum(item => item.Data.Count);

			if (IsIrregularTiming)
			{
				var lastAddTime = dataItems.Last().TimeStamps.Last();
				var firstAddTime = dataItems.First().TimeStamps.First();

				if (totalPointsToAdd >= MaxAvailableCount)
				{
					// removeCount always equal to _data.Count
					skipCount = 0;
					// Oldest time the window may keep, measured back from the newest incoming
					// timestamp.
					var firstTime = lastAddTime - MaxAvailableRelativeTime;
					foreach (var item in dataItems)
					{
						if (item.TimeStamps.Last() < firstTime)
							skipCount += item.TimeStamps.Count;
						else
						{
							// The search position for the window start inside the first container
							// that reaches it is added to the count skipped from the earlier
							// containers.
							skipCount += item.TimeStamps.BinarySearch(firstTime, roundUp: true);
							break;
						}
					}

					// The time rule alone may keep too many, so the count rule sets a floor on
					// points skipped.
					skipCount = Math.Max(skipCount, totalPointsToAdd - MaxAvailableCount);
					countToRemove = _data.Count;
				}
				else
				{
					// Get the smallest count possible which is beyond the max
					skipCount = 0;
					// Clamped so at least enough old points go to fit capacity, and no more than
					// exist. Example: 800 stored, 300 added, capacity 1000 gives at least 100
					// removed even if all are within the window.
					countToRemove = _timeStamps.BinarySearch(lastAddTime - MaxAvailableRelativeTime, roundUp: true);
					countToRemove = countToRemove.Clamp(_data.Count + totalPointsToAdd - MaxAvailableCount, _data.Count);
				}
			}
			else
			{
				if (totalPointsToAdd > MaxAvailableCount)
				{
					skipCount = totalPointsToAdd - MaxAvailableCount;
					countToRemove = _data.Count;
				}
				else
				{
					skipCount = 0;
					countToRemove = Math.Max(0, totalPointsToAdd + _data.Count - MaxAvailableCount);
				}
			}
		}

		~ChannelData()
		{
			Dispose(false);
		}

		#endregion Class Members

		/// <summary>
		/// Stopping an active feed here waits for the task and can rethrow its captured exception.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (_addingData)
				StopAddingData();
		}

		#region Internal and Public Data Members

		internal override ReaderWriterLockSlim DataLock
		{
			get { return _dataLock; }
		}

		public override bool Any()
		{
			return ReadLock(() => _data.Any());
		}

		public override IList<double> GetAllAvailableData()
		{
			return ReadLock(() => _data.GetRange(0, _data.Count));
		}

		public override IList<double> GetRange(long startIndex, int count)
		{
			// startIndex is absolute; subtracting the offset converts it to a buffer position.
			return ReadLock(() => _data.GetRange((int)(startIndex - UnsafeStartIndexOffset), count));
		}

		public override void GetDecimatedData(PrecisionDateTime startTime, PrecisionDateTime endTime, int targetCount,
		                                      out IList<double> data, out IList<double> timeStamps)
		{
			if (!IsIrregularTiming)
				throw new InvalidOperationException("For channels with regular timing, use the other version of GetDecimatedData");

			if (endTime <= startTime || targetCount < 1)
			{
				data = new List<double>();
				timeStamps = new List<double>();
				return;
			}
	
			List<double> internalData = null;
			List<double> internalTimeStamps = null;
			ReadLock(() =>
				{
					// No lock on Count because it only access a single variable, which we know is thread-safe because of ReadLock, and these
					// value is only changed on the main thread.
					if (UnsafeCount < 1)
					{
						internalData = new List<double>();
						internalTimeStamps = new List<double>();
						return;
					}
					// Times are converted to relative seconds before decimation over the raw
					// buffers.
					Decimator.DecimateTimestampedData(targetCount, _data, _timeStamps, RelativeFromAbsoluteTime(startTime).TotalSeconds,
														RelativeFromAbsoluteTime(endTime).TotalSeconds, out internalData, out internalTimeStamps);
				});

			data = internalData;
			timeStamps = internalTimeStamps;
		}

		public override IList<double> GetDecimatedData(PrecisionDateTime startTime, PrecisionDateTime endTime, int targetCount, out double interval,
		                                               out double startTimeOffset)
		{
			if (IsIrregularTiming)
				throw new InvalidOperationException("For channels with irregular timing, use the other version of GetDecimatedData");

			if (endTime <= startTime || targetCount < 1)
			{
				interval = 1;
				startTimeOffset = 0;
				return new List<double>();
			}

			double internalInterval = 0;
			double internalStartTimeOffset = 0;
			IList<double> data = ReadLock(() =>
			{
				// No lock on Count because it only access a single variable, which we know is thread-safe because of ReadLock, and these
				// value is only changed on the main thread.
				if (UnsafeCount < 1)
				{
					internalInterval = 1;
					internalStartTimeOffset = 0;
					return new List<double>();
				}

				// Calculate the startIndex and endIndex, clamping to ensure they are within the correct range
				int startIndex = (int)(UnsafeIndexFromAbsoluteTime(startTime, false).Clamp(UnsafeStartIndexOffset, UnsafeCount - 1) - UnsafeStartIndexOffset);
				int endIndex = (int)(UnsafeIndexFromAbsoluteTime(endTime, roundUp: true).Clamp(UnsafeStartIndexOffset, UnsafeCount - 1) - UnsafeStartIndexOffset);

				int count = endIndex - startIndex + 1;
				if (count <= 0)
				{
					internalInterval = 1;
					internalStartTimeOffset = 0;
					return new List<double>();
				}

				// The integer division truncates before the value is stored: count 1000 and
				// targetCount 300 give 2000 / 300 = 6.
				internalInterval = count * 2 / targetCount;
				
				// Adjust the startIndex to account for the interval gap and align correctly
				if (internalInterval > 1)
					startIndex -= (startIndex % (int)internalInterval);
				
				//Ensure the count is sufficient once the startIndex has been adjusted
				if (count + startIndex > _data.Count)
					count = Math.Max(0, _data.Count - startIndex); 

				// Seconds from the adjusted first point to the requested start, which the caller
				// needs because alignment may move the start earlier.
				internalStartTimeOffset = startTime.Subtract(UnsafeAbsoluteTimeFromIndex(startIndex + UnsafeStartIndexOffset)).TotalSeconds;

				return Decimator.DecimateData((int)internalInterval, _data, startIndex, count);

			});

			interval = internalInterval;
			startTimeOffset = internalStartTimeOffset;
			return data;
		}
		
		internal CircularBuffer<double> UnsafeData
		{
			get { return _data; }
		}

		internal override CircularBuffer<double> UnsafeTimeStamps
		{
			get { return _timeStamps; }
		}

		/// <summary>
		/// Absolute index beyond the newest returns the newest value; an evicted index, or an empty
		/// channel, returns NaN.
		/// </summary>
		public override double GetDataPoint(long index)
		{
			return ReadLock(() =>
			{
				// No lock on Count because it only access a single variable, which we know is thread-safe because of ReadLock, and these
				// value is only changed on the main thread.
				if (UnsafeCount == 0)
					return double.NaN;
				if (index >= UnsafeCount)
					return _data[_data.Count - 1];
				if (index >= UnsafeStartIndexOffset)
				{
					int shiftedIndex = (int)(index - UnsafeStartIndexOffset);
					return _data[shiftedIndex];
				}

				return double.NaN;
			});
		}

		/// <summary>
		/// Allocates fresh buffers sized MaxAvailableCount, discarding stored data;
		/// UnsafeStartIndexOffset is reset only by Clear.
		/// </summary>
		public override void StartAddingData()
		{
			if (_addingData)
				throw new InvalidOperationException("Already adding data");

			_addingData = true;
			_addDataThreadException = null;
			_dataToAdd = new BlockingCollectionSlim<DataContainer>(DATA_TO_ADD_CAPACITY);

			WriteLock(() =>
				{
					_data = new CircularBuffer<double>(MaxAvailableCount);
					_timeStamps = new CircularBuffer<double>(MaxAvailableCount);
				});

			// Start separate thread for adding data, because it could potentially be slow to add data (i.e. bigger than MaxAvailableCount)
			_addDataTask = TaskUtils.RunLongRunning(AddDataThread);
		}

		/// <summary>
		/// CompleteAdding lets the task drain the queue and exit; Wait blocks until then, after
		/// which any captured failure is rethrown.
		/// </summary>
		public override void StopAddingData()
		{
			if (_addingData)
			{
				_addingData = false;
				if (_dataToAdd != null)
					_dataToAdd.CompleteAdding();

                if (_addDataTask != null)
                    _addDataTask.Wait();

				if (_addDataThreadException != null)
					_addDataThreadException.Throw();
			}
		}

		/// <summary>
		/// Empty or null input is ignored; a failure from the background task surfaces on the next
		/// call.
		/// </summary>
		public override void AddData(IList<double> data)
		{
			if (!_addingData)
				throw new InvalidOperationException("Cannot call this method until after calling StartAddingData");
			if (IsIrregularTiming)
				throw new InvalidOperationException("This method may only be used with regular timing");

			if (data == null || data.Count < 1)
				return;
			if (_addDataThreadException != null)
				_addDataThreadException.Throw();

			_dataToAdd.Add(new DataContainer(data));
		}

		public override void AddData(IList<double> data, IList<double> timeStamps)
		{
			if (!_addingData)
				throw new InvalidOperationException("Cannot call this method until after calling StartAddingData");
			if (!IsIrregularTiming)
				throw new InvalidOperationException("This method may only be used with irregular timing.");
			// Values and timestamps are paired by position, so counts must match.
			if (data != null && data.Count != timeStamps.Count)
				throw new ArgumentException("The counts of the data and timestamp arrays do not match.");
			
			if (data == null || data.Count < 1)
				return;
			if (_addDataThreadException != null)
				_addDataThreadException.Throw();

			_dataToAdd.Add(new DataContainer(data, timeStamps));
		}

		#region DataContainer Class

		/// <summary>
		/// Keeps references to the caller's lists, which the background task reads later, so
		/// callers should not modify them after AddData.
		/// </summary>
		private class DataContainer
		{
			public DataContainer(IList<double> data)
			{
				Data = data;
			}

			public DataContainer(IList<double> data, IList<double> timeStamps)
			{
				Data = data;
				TimeStamps = timeStamps;
			}

			public IList<double> Data { get; private set; }

			public IList<double> TimeStamps { get; private set; }
		}

		#endregion DataContainer Class

		public double Min
		{
			get { return _min; }
			// Written from the background task, so the change notification is posted
			// asynchronously to the UI thread.
			private set
			{
				if (_min != value)
				{
					_min = value;
					Util.BeginInvokeOnUIThread(() => OnPropertyChanged("Min"), DispatcherPriority.Normal);
				}
			}
		}

		public double Max
		{
			get { return _max; }
			private set
			{
				if (_max != value)
				{
					_max = value;
					Util.BeginInvokeOnUIThread(() => OnPropertyChanged("Max"), DispatcherPriority.Normal);
				}
			}
		}

		private void UpdateMinMax(IList<double> data)
		{
			double min = Min;
			double max = Max;

			foreach (var value in data)
			{
				if (Double.IsNaN(min) || value < min)
					min = value;
				if (Double.IsNaN(max) || value > max)
					max = value;
			}

			Min = min;
			Max = max;
		}

		#endregion Internal and Public Data Members

		/// <summary>
		/// Swaps in the shared empty buffer and resets the offset, so absolute indexes restart at
		/// zero.
		/// </summary>
		public override void Clear()
		{
			WriteLock(() =>
				{
					_timeStamps = NO_CAPAICTY_BUFFER;
					_data = NO_CAPAICTY_BUFFER;
					Min = Double.NaN;
					Max = Double.NaN;
					UnsafeStartIndexOffset = 0;
				});

			// StartTime is guarded by TimeInfoLock rather than the data lock.
			lock (TimeInfoLock)
				StartTime = PrecisionDateTime.MinValue;

			RaiseAvailableDataRangeChanged(cleared: true);
		}

		/// <summary>
		/// Returns a buffer position, not an absolute index; ties keep the earliest match because
		/// the comparison is strict, and empty data returns 0.
		/// </summary>
		public override long GetIndexOfClosestValue(double value)
		{
			return ReadLock(() =>
				{
					if (_data == null || _data.Count < 1)
						return 0;
					int index = 0;
					double difference = Math.Abs(value - _data[0]);
					for (int i = 1; i < _data.Count; i++)
					{
						double bufferValue = _data[i];
						double newDifference = Math.Abs(value - bufferValue);
						if (newDifference < difference)
						{
							index = i;
							difference = newDifference;
						}
					}

					return index;
				});
		}

		/// <summary>
		/// One past the newest absolute index; reading it requires holding DataLock.
		/// </summary>
		internal override long UnsafeCount
		{
			get { return UnsafeStartIndexOffset + _data.Count; }
		}

		/// <summary>
		/// Falls back to -10..10 when there is no data or the range ends before the retained data,
		/// and pads a single point by 0.5 each side.
		/// </summary>
		public Range<double> GetYAxisRange(Range<double> range)
		{
			return ReadLock(() =>
				{
					if (_data.Count == 0)
						return new Range<double>(-10, 10);

					long minIndex = UnsafeIndexFromRelativeTime(range.Minimum);
					if (minIndex < UnsafeStartIndexOffset)
						minIndex = UnsafeStartIndexOffset;
					long maxIndex = UnsafeIndexFromRelativeTime(range.Maximum);
					if (maxIndex < UnsafeStartIndexOffset)
						return new Range<double>(-10, 10);

					int startIndex = (int)(minIndex - UnsafeStartIndexOffset);
					int endIndex = (int)(maxIndex - UnsafeStartIndexOffset);

					if (maxIndex == minIndex) // Only one point
						return new Range<double>(_data[startIndex] - 0.5, _data[startIndex] + 0.5);

					double min = _data[startIndex];
					double max = _data[startIndex];

					// startIndex + 1 = skip first item because it's the min and max default
					for (int i = startIndex + 1; i <= endIndex; i++)
					{
						double item = _data[i];
						if (item < min)
							min = item;
						if (item > max)
							max = item;
					}

					return new Range<double>(min, max);
				});
		}
	}
}
