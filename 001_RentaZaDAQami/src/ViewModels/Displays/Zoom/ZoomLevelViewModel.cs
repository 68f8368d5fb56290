/*
 * Steps a zoom level through an ascending list of standard levels and exposes zoom-in and zoom-out
 * commands for it. ZoomUp moves CurrentZoomLevel to the next larger level and ZoomDown to the next
 * smaller one. The reverse flag decides which of these zoom in maps to, so a multiplier-based zoom
 * with reverse set grows the level while the time-based zoom shrinks it. Each command records the
 * old level, moves, and then raises ZoomedIn or ZoomedOut carrying that old level.
 */
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace RentaZa.DAQami.ViewModels.Displays.Zoom
{
    using System.Linq;

    public abstract class ZoomLevelViewModel : ViewModel
    {
        /// <summary>
        /// Create the zoom server.
        /// </summary>
        /// <param name="standardZoomLevels">Not modifyable list of zoom levels.</param>
        /// <param name="reverseOrder">True (rounds to next) false (rounds to previous level).</param>
        public ZoomLevelViewModel(System.Collections.Generic.List<double> standardZoomLevels, bool reverseOrder)
        {
            // The list is stored as given, not copied. ZoomUp and ZoomDown run BinarySearch on it,
            // so it must be sorted ascending and non-empty, and MinZoomLevel and MaxZoomLevel read
            // its first and last entries.
            _standardZoomLevels = standardZoomLevels;
            _reverseOrder = reverseOrder;
            _zoomInCommand = new DelegateCommand(DoZoomIn, CanZoomIn);
            _zoomOutCommand = new DelegateCommand(DoZoomOut, CanZoomOut);
        }

        #region commands
        DelegateCommand _zoomInCommand;
        DelegateCommand _zoomOutCommand;

        public ICommand ZoomInCommand { get { return _zoomInCommand; } }
        /// <summary>
        /// With reverse set, zooming in moves to larger levels, so it is possible only below the
        /// maximum. Otherwise it moves to smaller levels and needs the level to be above the
        /// minimum.
        /// </summary>
        bool CanZoomIn(object obj)
        {
            if (_reverseOrder)
            {
                return CurrentZoomLevel < MaxZoomLevel;
            }
            return CurrentZoomLevel > MinZoomLevel;
        }

        private void DoZoomIn(object obj)
        {
            double oldZoomLevel = CurrentZoomLevel;

            if (_reverseOrder)
            {
                ZoomUp();
            }
            else
            {
                ZoomDown();
            }

            // Handlers get the level from before the move, and the new one is in CurrentZoomLevel.
            // The event fires even when ZoomUp or ZoomDown left the level unchanged.
            ZoomedIn(this, new ZoomEventArgs(oldZoomLevel));
        }

        public ICommand ZoomOutCommand { get { return _zoomOutCommand; } }
        bool CanZoomOut(object obj)
        {
            if (_reverseOrder)
            {
                return CurrentZoomLevel > MinZoomLevel;
            }
            return CurrentZoomLevel < MaxZoomLevel;
        }

        private void DoZoomOut(object obj)
        {
            double oldZoomLevel = CurrentZoomLevel;
            if (_reverseOrder)
            {
                ZoomDown();
            }
            else
            {
                ZoomUp();
            }
            ZoomedOut(this, new ZoomEventArgs(oldZoomLevel));
        }
        #endregion
        
        /// <summary>
        /// Starts at 1, which need not be in the list, because the search in ZoomUp and ZoomDown
        /// handles levels that fall between entries.
        /// </summary>
        private double _currentZoomLevel = 1;
        private readonly System.Collections.Generic.List<double> _standardZoomLevels;
        private readonly bool _reverseOrder;
        
        /// <summary>
        /// List of standard zoom levels .
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<double> StandardZoomLevels
        {
            get
            {
                return _standardZoomLevels;
            }
        }

        public double MinZoomLevel
        {
            get
            {
                return StandardZoomLevels.First();
            }
        }

        public double MaxZoomLevel
        {
            get
            {
                return StandardZoomLevels.Last();
            }
        }

        /// <summary>
        /// Raised when the zoom level is increased.
        /// </summary>
        public event System.EventHandler<ZoomEventArgs> ZoomedIn = (param0, param1) => { };

        /// <summary>
        /// Raised when the zoom level is decreased.
        /// </summary>
        public event System.EventHandler<ZoomEventArgs> ZoomedOut = (param0, param1) => { };

        public void ZoomUp()
        {
            var zoomLevels = _standardZoomLevels;

            if (CurrentZoomLevel < zoomLevels.Last())
            {
                // A hit steps to the following entry. A miss returns the bitwise complement of the
                // index of the first larger entry.
                int index = zoomLevels.BinarySearch(CurrentZoomLevel);

                if (index >= 0)
                {
                    CurrentZoomLevel = zoomLevels[index + 1];
                }
                else
                {
                    // Example with levels 1, 2, 4, 8 and current 3: the search returns ~2, so the
                    // level becomes 4. When that first larger entry is the last one, as for
                    // current 5, the level is doubled to 10 instead of being taken from the list.
                    int indexOfNextLowerItem = ~index;
                    if (indexOfNextLowerItem == zoomLevels.Count - 1)
                    {
                        CurrentZoomLevel *= 2;
                    }
                    else
                    {
                        CurrentZoomLevel = zoomLevels[indexOfNextLowerItem];
                    }
                }
            }
        }
        
        public void ZoomDown()
        {
            var zoomLevels = _standardZoomLevels;

            // A level at or below the first entry is left unchanged. Example with levels 1, 2, 4,
            // 8: current 4 is found at index 2 and steps to 2, while current 3 is a miss giving
            // ~2, so entry 1, also 2, is taken. A level of 10, above the last entry, lands on 8.
            if (CurrentZoomLevel > zoomLevels.First())
            {
                int index = zoomLevels.BinarySearch(CurrentZoomLevel);

                if (index >= 0)
                {
                    CurrentZoomLevel = zoomLevels[index - 1];
                }
                else
                {
                    int indexOfNextLowerItem = ~index;
                    CurrentZoomLevel = zoomLevels[indexOfNextLowerItem-1];
                }
            }
        }

        public double CurrentZoomLevel
        {
            get { return _currentZoomLevel; }
            set
            {
                if (_currentZoomLevel != value)
                {
                    _currentZoomLevel = value;
                    OnPropertyChanged("CurrentZoomLevel");
                    // The enabled state of both commands depends on the level, so both are
                    // re-queried on every change.
                    _zoomInCommand.InvalidateCanExecute();
                    _zoomOutCommand.InvalidateCanExecute();
                }
            }
        }
    }

    /// <summary>
    /// ViewModel for handling zoom feature.
    /// </summary>
    public class MultiplierBasedZoomLevelViewModel : ZoomLevelViewModel
    {
        /// <summary>
        /// Display for the ZoomLevelDropDown.
        /// </summary>
        public MultiplierBasedZoomLevelViewModel(double minZoomFactor, double maxZoomFactor, bool reverse) : base(BuildStandardZoomLevels(minZoomFactor, maxZoomFactor), reverse)
        {
        }

        private static System.Collections.Generic.List<double> BuildStandardZoomLevels(double minZoomFactor, double maxZoomFactor)
        {
            var results = new System.Collections.Generic.List<double>();
            // Doubles from the minimum for as long as the level stays within the maximum, so 1 and
            // 10 give 1, 2, 4, 8. The result is ascending, as BinarySearch requires.
            for (double level = minZoomFactor; level <= maxZoomFactor; level = level * 2)
            {
                results.Add(level);
            }
            return results;
        }
    }

    public class TimeBasedZoomLevelViewModel : ZoomLevelViewModel
    {
        /// <summary>
        /// Shared by every time-based instance and passed uncopied to the base. It is sorted
        /// ascending from .1e-6 up to 28*24*60*60.
        /// </summary>
        private static readonly System.Collections.Generic.List<double> _standardZoomLevels = new System.Collections.Generic.List<double>()
        {
            .1e-6, .25e-6, .5e-6, 1e-6, 5e-6,
            10e-6, 25e-6, 50e-6, 100e-6, 250e-6, 
            500e-6, 1e-3, 5e-3, 10e-3, 25e-3, 
            50e-3, 100e-3, 250e-3, 500e-3, 1,
            2, 3, 5, 10, 30, 
            60, 2*60, 5*60, 10*60, 15*60, 
            30*60, 60*60, 2*60*60, 6*60*60, 12*60*60,
            15*60*60, 24*60*60, 2*24*60*60, 5*24*60*60, 7*24*60*60,
            14*24*60*60, 28*24*60*60
        };

        /// <summary>
        /// The reverse flag is false, so zoom in moves to smaller entries of this list.
        /// </summary>
        public TimeBasedZoomLevelViewModel()
            : base(_standardZoomLevels, false)
        {
        }
    }

}
