// Stand-in for NationalInstruments.Controls.Primitives.ValuePresenterArgs (National Instruments
// Measurement Studio): the context handed to a value formatter. It carries nothing here.
namespace NationalInstruments.Controls.Primitives
{
    public class ValuePresenterArgs
    {
    }
}
