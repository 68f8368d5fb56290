// Stand-in for NationalInstruments.Controls.Primitives.CursorBase (National Instruments
// Measurement Studio): base of the elements placed over a graph's plot area. The graph tells
// each one which graph it belongs to.
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.Controls.Primitives
{
    public abstract class CursorBase : Control
    {
        protected CursorBase()
        {
            Focusable = false;
        }

        /// <summary>
        /// The graph whose plot area holds this cursor, or null.
        /// </summary>
        internal Graph Owner { get; set; }

        /// <summary>
        /// Called by the graph after its data or axis ranges changed.
        /// </summary>
        internal virtual void OnGraphChanged()
        {
            InvalidateVisual();
        }
    }
}
