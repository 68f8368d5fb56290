/*
 * Two directions, top or bottom, for a flip.
 */
namespace RentaZa.DAQami.ViewModels
{
    public enum FlipDirection {
        Top,
        Bottom,
    }
}
