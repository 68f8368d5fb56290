/*
 * Bundles one theme's internal name, localized name and three brushes; ToString returns Name
 * rather than LocalizedName.
 */
using System.Windows.Media;

namespace RentaZa.DAQami.Helpers
{
    public class DisplayTheme
    {
        public string Name { get; set; }
        public Brush BorderBrush { get; set; }
        public Brush Foreground { get; set; }
        public Brush Background { get; set; }
        public string LocalizedName { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
