// Stand-in for National Instruments Measurement Studio's NationalInstruments.Controls.ScaleInteractionModes
// (only the values this program uses): what the user may do with a graph axis.
using System;

namespace NationalInstruments.Controls
{
    [Flags]
    public enum ScaleInteractionModes
    {
        /// <summary>The user cannot change the axis.</summary>
        None = 0,

        /// <summary>The user may edit the axis range.</summary>
        Default = 1
    }
}
