/*
 * Base for a channel's sample store that converts between sample indices, relative seconds and
 * absolute times, leaving storage, decimation and range reads to subclasses. Two locks work
 * together: the subclass-supplied reader-writer DataLock guards the samples, count, timestamps and
 * start index offset, while TimeInfoLock groups the start time, scan rate and timing mode. Members
 * named Unsafe do no DataLock work themselves; the public wrappers call them inside ReadLock. With
 * regular timing, index i lies at i / ScanRate seconds. With irregular timing, stored timestamps
 * give the times from StartIndexOffset onward. Reset clears the data first and then installs new
 * timing on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using RentaZa.DAQami.Shared.Collections;
using RentaZa.DAQami.Helpers;
using NationalInstruments;
using NationalInstruments.Controls;
using RentaZa.DAQami.Shared;

namespace RentaZa.DAQami.ViewModels.ChannelModels.Data
{
	public abstract class ChannelDataBase : ViewModel
	{
		private PrecisionDateTime _startTime;
		private double _scanRate;
		private bool _isIrregularTiming;
		/// <summary>
		/// Index of the sample held at position 0 of UnsafeTimeStamps; earlier indices are timed
		/// from the scan rate alone.
		/// </summary>
		private long _startIndexOffset;

        public abstract bool Any();
        public abstract void Clear();
		public abstract void AddData(IList<double> data);
		public abstract void AddData(IList<double> data, IList<double> timeStamps);

		public abstract double GetDataPoint(long index);
		public abstract IList<double> GetDecimatedData(PrecisionDateTime startTime, PrecisionDateTime endTime, int targetCount, out double interval, out double startTimeOffset);
		public abstract void GetDecimatedData(PrecisionDateTime startTime, PrecisionDateTime endTime, int targetCount, out IList<double> data, out IList<double> timeStamps);
        public abstract IList<double> GetAllAvailableData();
		public abstract IList<double> GetRange(long startIndex, int count);
        public abstract long GetIndexOfClosestValue(double value);

        /// <summary>
        /// These are read without locking, so callers must already hold DataLock, as every public
        /// wrapper below does.
        /// </summary>
        internal abstract long UnsafeCount { get; }
		internal abstract CircularBuffer<double> UnsafeTimeStamps { get; }
		internal abstract ReaderWriterLockSlim DataLock { get; }

		/// <summary>
		/// Starts as an empty lambda, so raising the event needs no null check. Add and remove
		/// build a new delegate and swap it in with a compare-exchange, retrying if another thread
		/// changed the field in between, so concurrent subscribers are not lost.
		/// </summary>
		private EventHandler<AvailableDataRangeChangedEventArgs> _availableDataRangeChanged = (param0, param1) => { };
		public event EventHandler<AvailableDataRangeChangedEventArgs> AvailableDataRangeChanged
		{
			add
			{
				EventHandler<AvailableDataRangeChangedEventArgs> oldHandler;
				EventHandler<AvailableDataRangeChangedEventArgs> newHandler;
				do
				{
					oldHandler = this._availableDataRangeChanged;
					newHandler = (EventHandler<AvailableDataRangeChangedEventArgs>)Delegate.Combine(oldHandler, value);
				} while (Interlocked.CompareExchange(ref this._availableDataRangeChanged, newHandler, oldHandler) != oldHandler);
			}
			remove
			{
				EventHandler<AvailableDataRangeChangedEventArgs> oldHandler;
				EventHandler<AvailableDataRangeChangedEventArgs> newHandler;
				do
				{
					oldHandler = this._availableDataRangeChanged;
					newHandler = (EventHandler<AvailableDataRangeChangedEventArgs>)Delegate.Remove(oldHandler, value);
				} while (Interlocked.CompareExchange(ref this._availableDataRangeChanged, newHandler, oldHandler) != oldHandler);
			}
		}

		protected void RaiseAvailableDataRangeChanged(bool cleared)
		{
			this._availableDataRangeChanged(this, new AvailableDataRangeChangedEventArgs(cleared));
		}

		/// <summary>
		/// These defaults mean no limit. A finite time limit is turned into a sample count by
		/// UpdateMaxAvailableCount.
		/// </summary>
		private int _maxAvailableCount = int.MaxValue;
		private double _maxAvailableRelativeTime = double.PositiveInfinity;
		private readonly object _timeInfoLock = new object();

		public ChannelDataBase()
		{
		}

		public virtual void StartAddingData()
		{
		}

		public virtual void StopAddingData()
		{
		}

		public long Count
		{
			get 
            {
                return this.ReadLock(() => this.UnsafeCount);
			}
		}

		public double MaxAvailableRelativeTime
		{
			get
			{
				return this._maxAvailableRelativeTime;
			}
			set
			{
				Action raiseChanged = null;
				if (this._maxAvailableRelativeTime != value)
				{
					this._maxAvailableRelativeTime = value;
					if (raiseChanged == null)
					{
						raiseChanged = () => this.OnPropertyChanged("MaxAvailableRelativeTime");
					}
					// The notice is queued to the UI thread, then the count limit is recomputed
					// for the new time.
					Util.BeginInvokeOnUIThread(raiseChanged);
					this.UpdateMaxAvailableCount();
				}
			}
		}

		/// <summary>
		/// Infinite or NaN time gives int.MaxValue. Otherwise, for example, 2.5 s at 1000 Hz gives
		/// ceiling(2500) = 2500, while 0.001 s at 1000 Hz gives 1, which is raised to the floor of
		/// 2. A zero, infinite or NaN scan rate, or a zero time, leaves the previous count in
		/// place.
		/// </summary>
		private void UpdateMaxAvailableCount()
		{
			double scanRate = this.ScanRate;
			double maxTime = this.MaxAvailableRelativeTime;
			if (double.IsInfinity(maxTime) || double.IsNaN(maxTime))
			{
				this.MaxAvailableCount = int.MaxValue;
				return;
			}
			if (scanRate != 0 && maxTime != 0 && !double.IsInfinity(scanRate) && !double.IsNaN(scanRate))
			{
				// The product is capped at int.MaxValue before the cast to int.
				this.MaxAvailableCount = (int)Math.Max(2, Math.Min(int.MaxValue, Math.Ceiling(maxTime * scanRate)));
			}
		}

		public int MaxAvailableCount
		{
			get
			{
				return this._maxAvailableCount;
			}
			private set
			{
				Action raiseChanged = null;
				if (this._maxAvailableCount != value)
				{
					this._maxAvailableCount = value;
					if (raiseChanged == null)
					{
						raiseChanged = () => this.OnPropertyChanged("MaxAvailableCount");
					}
					Util.BeginInvokeOnUIThread(raiseChanged);
				}
			}
		}

		/// <summary>
		/// The setter takes no lock itself; Reset calls it inside WriteLock. The change notice goes
		/// out on the UI thread.
		/// </summary>
		internal virtual long UnsafeStartIndexOffset 
        {
			get
			{
				return this._startIndexOffset;
			}
			set
			{
				Action raiseChanged = null;
				if (this._startIndexOffset != value)
				{
					this._startIndexOffset = value;					
					if (raiseChanged == null)
					{
						raiseChanged = () => this.OnPropertyChanged(() => this.StartIndexOffset);
					}
					Util.BeginInvokeOnUIThread(raiseChanged);
				}
			}
		}

		public long StartIndexOffset
		{
			get
			{
				// Read under DataLock so the offset agrees with the samples read alongside it.
				return this.ReadLock(() => this._startIndexOffset);
			}
		}

		protected object TimeInfoLock
		{
			get { return _timeInfoLock; }
		}

		public virtual void Reset(PrecisionDateTime startTime, double scanRate, bool isIrregularTiming, long startIndexOffset)
		{
			// Clear runs first on the calling thread. The three timing values are then set
			// together under TimeInfoLock on the UI thread at Send priority, so readers never see
			// a mix of old and new. The offset is written under the write lock.
			Clear();

			Util.InvokeOnUIThread(() =>
			{
				lock (TimeInfoLock)
				{
					this.StartTime = startTime;
					this.ScanRate = scanRate;
					this.IsIrregularTiming = isIrregularTiming;
				}

                this.WriteLock(() => this.UnsafeStartIndexOffset = startIndexOffset);
			}, DispatcherPriority.Send);
		}

		public bool IsIrregularTiming
		{
			get
			{
				lock (TimeInfoLock)
				{
					return this._isIrregularTiming;
				}
			}
			private set
			{
				Action raiseChanged = null;
				if (this._isIrregularTiming != value)
				{
					this._isIrregularTiming = value;
					if (raiseChanged == null)
					{
						raiseChanged = () => this.OnPropertyChanged("IsIrregularTiming");
					}
					Util.BeginInvokeOnUIThread(raiseChanged);
				}
			}
		}

		public PrecisionDateTime StartTime
		{
			get
			{
				lock (TimeInfoLock)
				{
					return this._startTime;
				}
			}
			// Unlike the other setters, this one queues the change notice even when the value is
			// unchanged.
			protected set
			{
				lock (TimeInfoLock)
				{
					if (this._startTime != value)
					{
						this._startTime = value;					
					}
				}

				Util.BeginInvokeOnUIThread(() => this.OnPropertyChanged("StartTime"));
			}
		}

		public PrecisionDateTime EndTime
		{
			get
			{
                // With no samples the end equals the start; otherwise it is the absolute time of
                // index Count - 1.
                return this.ReadLock(() => this.UnsafeCount <= 0 ? this.StartTime : this.UnsafeAbsoluteTimeFromIndex(this.UnsafeCount - 1));
			}
		}

		public double ScanRate
		{
			get
			{
				return this._scanRate;
			}
			protected set
			{
				Action raiseChanged = null;
				if (this._scanRate != value)
				{
					this._scanRate = value;
					if (raiseChanged == null)
					{
						raiseChanged = () => this.OnPropertyChanged("ScanRate");
					}
					Util.BeginInvokeOnUIThread(raiseChanged);
					this.UpdateMaxAvailableCount();
				}
			}
		}

		public PrecisionDateTime AbsoluteTimeFromIndex(long index)
		{
            return this.ReadLock(() => this.UnsafeAbsoluteTimeFromIndex(index));
		}

		public PrecisionDateTime AbsoluteFromRelativeTime(double relativeTime)
		{
			PrecisionDateTime result;
			lock (TimeInfoLock)
			{
				result = this.StartTime + new PrecisionTimeSpan(relativeTime);
			}
			return result;
		}

		public PrecisionDateTime AbsoluteTimeFromRelativeTime(PrecisionTimeSpan relativeTime)
		{
			return this.StartTime + relativeTime;
		}

		/// <summary>
		/// Adds the index's relative time to StartTime under TimeInfoLock; the caller holds
		/// DataLock.
		/// </summary>
		internal PrecisionDateTime UnsafeAbsoluteTimeFromIndex(long index)
		{
			PrecisionDateTime result;
			lock (TimeInfoLock)
			{
				result = this.StartTime + this.UnsafeRelativeTimeFromIndex(index);
			}
			return result;
		}

		/// <summary>
		/// Index 0 is always zero. With irregular timing and no timestamps the result is zero. Past
		/// the stored timestamps, time is extrapolated at ScanRate: with offset 10, 5 timestamps
		/// ending at 2.0 s, rate 100 and index 17, the extra count is 17 - 10 - 5 = 2, giving 2.0 +
		/// 2/100 = 2.02 s. Indices before the offset use index / ScanRate. Otherwise the timestamp
		/// at index - offset is used. Regular timing gives index / ScanRate, for example 250 / 1000
		/// = 0.25 s.
		/// </summary>
		internal PrecisionTimeSpan UnsafeRelativeTimeFromIndex(long index)
		{
			PrecisionTimeSpan result;
			if (index == 0)
			{
				result = PrecisionTimeSpan.Zero;
			}
			else
			{
				lock (TimeInfoLock)
				{
					if (this.IsIrregularTiming)
					{
						if (this.UnsafeTimeStamps.Count < 1)
						{
							result = PrecisionTimeSpan.Zero;
						}
						else if (index - this.UnsafeStartIndexOffset >= this.UnsafeTimeStamps.Count)
						{
							long offset = index - this.UnsafeStartIndexOffset - this.UnsafeTimeStamps.Count;
							result = new PrecisionTimeSpan(this.UnsafeTimeStamps[this.UnsafeTimeStamps.Count - 1] + offset / this.ScanRate);
						}
						else if (index < this.UnsafeStartIndexOffset)
						{
							result = new PrecisionTimeSpan(index / this.ScanRate);
						}
						else
						{
							result = new PrecisionTimeSpan(this.UnsafeTimeStamps[(int)(index - this.UnsafeStartIndexOffset)]);
						}
					}
					else
					{
						result = new PrecisionTimeSpan(index / this.ScanRate);
					}
				}
			}
			return result;
		}

		public PrecisionTimeSpan RelativeTimeFromIndex(long index)
		{
            return this.ReadLock(() => this.UnsafeRelativeTimeFromIndex(index));
		}

		public PrecisionTimeSpan RelativeFromAbsoluteTime(PrecisionDateTime absoluteTime)
		{
			PrecisionTimeSpan result;
			lock (TimeInfoLock)
			{
				result = absoluteTime - this.StartTime;
			}
			return result;
		}

		/// <summary>
		/// Returns the nearest index for a time. Irregular timing searches the timestamps for the
		/// nearest value and adds the offset, with no clamp to Count. Regular timing rounds time ×
		/// rate and clamps to 0..Count-1: 0.0126 s at 1000 Hz gives 12.6, which becomes 13.
		/// Math.Round rounds halves to even, so 12.5 gives 12.
		/// </summary>
		internal long UnsafeIndexFromRelativeTime(double relativeTimeSeconds)
		{
			long result;
			lock (TimeInfoLock)
			{
				if (this.IsIrregularTiming)
				{
					result = this.UnsafeTimeStamps.BinarySearchNearest(relativeTimeSeconds) + this.UnsafeStartIndexOffset;
				}
				else if (this.ScanRate == 0)
				{
					result = 0;
				}
				else
				{
					double floatIndex = Math.Round(relativeTimeSeconds * this.ScanRate);
					checked
					{
						try
						{
							long longIndex = Convert.ToInt64(floatIndex);
							result = MathUtils.Clamp(longIndex, 0, this.UnsafeCount - 1);
						}
						catch (OverflowException)
						{
							result = 0;
						}
					}
				}
			}
			return result;
		}

		internal long UnsafeIndexFromRelativeTime(PrecisionTimeSpan relativeTime, bool roundUp)
		{
			return this.UnsafeIndexFromRelativeTime(relativeTime.TotalSeconds, roundUp);
		}

		internal long UnsafeIndexFromAbsoluteTime(PrecisionDateTime absoluteTime, bool roundUp)
		{
			return this.UnsafeIndexFromRelativeTime(absoluteTime - this.StartTime, roundUp);
		}

		/// <summary>
		/// Ceiling picks the first sample at or after the time, floor the last at or before it:
		/// 0.0126 s at 1000 Hz gives 13 or 12. Irregular timing passes roundUp to the timestamp
		/// search and adds the offset. A zero rate gives 0.
		/// </summary>
		internal long UnsafeIndexFromRelativeTime(double relativeTimeSeconds, bool roundUp)
		{
			long result;
			if (this.IsIrregularTiming)
			{
				result = this.UnsafeTimeStamps.BinarySearch(relativeTimeSeconds, roundUp) + this.UnsafeStartIndexOffset;
			}
			else if (this.ScanRate == 0)
			{
				result = 0;
			}
			else
			{
				double floatIndex;
				if (roundUp)
				{
					floatIndex = Math.Ceiling(relativeTimeSeconds * this.ScanRate);
				}
				else
				{
					floatIndex = Math.Floor(relativeTimeSeconds * this.ScanRate);
				}
				checked
				{
					try
					{
						long longIndex = Convert.ToInt64(floatIndex);
						result = MathUtils.Clamp(longIndex, 0, this.UnsafeCount - 1);
					}
					catch (OverflowException)
					{
						result = 0;
					}
				}
			}
			return result;
		}

		public long IndexFromRelativeTime(double relativeTimeSeconds)
		{
			return this.ReadLock(() => this.UnsafeIndexFromRelativeTime(relativeTimeSeconds));
		}

		public long IndexFromRelativeTime(PrecisionTimeSpan relativeTime, bool roundUp)
		{
			return this.ReadLock(() => this.UnsafeIndexFromRelativeTime(relativeTime, roundUp));
		}

		public long IndexFromAbsoluteTime(PrecisionDateTime absoluteTime, bool roundUp)
		{
			return this.ReadLock(() => this.UnsafeIndexFromAbsoluteTime(absoluteTime, roundUp));
		}

		/// <summary>
		/// Starts from the nearest index. If its time is above the range, it falls back to the last
		/// index at or below Maximum; if below, to the first at or above Minimum. When that
		/// fallback overshoots the other bound, so no sample lies inside the range, the candidates
		/// from both bounds are compared and the one closer to the requested time wins. On a tie
		/// the second candidate is returned.
		/// </summary>
		public long IndexFromRelativeTime(double relativeTimeSeconds, Range<double> range)
		{
			return this.ReadLock(() =>
			{
				long exactIndex = this.UnsafeIndexFromRelativeTime(relativeTimeSeconds);
				double exactValue = this.UnsafeRelativeTimeFromIndex(exactIndex).TotalSeconds;
				if (exactValue > range.Maximum)
				{
					exactIndex = this.UnsafeIndexFromRelativeTime(range.Maximum, false);
					exactValue = this.UnsafeRelativeTimeFromIndex(exactIndex).TotalSeconds;
					if (exactValue < range.Minimum)
					{
						long roundUpIndex = this.UnsafeIndexFromRelativeTime(range.Minimum, true);
						double roundUpValue = this.UnsafeRelativeTimeFromIndex(roundUpIndex).TotalSeconds;
						if (Math.Abs(exactValue - relativeTimeSeconds) < Math.Abs(roundUpValue - relativeTimeSeconds))
						{
							return exactIndex;
						}
						else
						{
							return roundUpIndex;
						}
					}
				}
				else if (exactValue < range.Minimum)
				{
					exactIndex = this.UnsafeIndexFromRelativeTime(range.Minimum, true);
					exactValue = this.UnsafeRelativeTimeFromIndex(exactIndex).TotalSeconds;
					if (exactValue > range.Maximum)
					{
						long roundDownIndex = this.UnsafeIndexFromRelativeTime(range.Maximum, false);
						double roundDownValue = this.UnsafeRelativeTimeFromIndex(roundDownIndex).TotalSeconds;
						if (Math.Abs(exactValue - relativeTimeSeconds) < Math.Abs(roundDownValue - relativeTimeSeconds))
						{
							return exactIndex;
						}
						else
						{
							return roundDownIndex;
						}
					}
				}

				return exactIndex;
			});
		}

		public long IndexFromRelativeTime(double relativeTimeSeconds, bool roundUp)
		{
			return this.ReadLock(() => this.UnsafeIndexFromRelativeTime(relativeTimeSeconds, roundUp));
		}

		/// <summary>
		/// These helpers exit the lock in finally, so an exception thrown by the action does not
		/// leave DataLock held.
		/// </summary>
		protected T ReadLock<T>(Func<T> action)
		{
			DataLock.EnterReadLock();
			try
			{
				return action();
			}
			finally
			{
				DataLock.ExitReadLock();
			}
		}

		protected void ReadLock(Action action)
		{
			DataLock.EnterReadLock();
			try
			{
				action();
			}
			finally
			{
				DataLock.ExitReadLock();
			}
		}

		protected T WriteLock<T>(Func<T> action)
		{
			DataLock.EnterWriteLock();
			try
			{
				return action();
			}
			finally
			{
				DataLock.ExitWriteLock();
			}
		}

		protected void WriteLock(Action action)
		{
			DataLock.EnterWriteLock();
			try
			{
				action();
			}
			finally
			{
				DataLock.ExitWriteLock();
			}
		}
	}
}
