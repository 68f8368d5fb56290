/*
 * Describes one kind of display by its label, enum value and thumbnail path. New display models
 * come from the factory delegate given to the constructor.
 */
using RentaZa.DAQami.ViewModels;
using System;

namespace RentaZa.DAQami.ViewModels.Displays
{
    public class DisplayType : ViewModel
    {
        Func<DisplayModel> _createDisplayModel;

        public DisplayType(string name, DisplayTypeEnum type, string smallThumbnailPath, Func<DisplayModel> createDisplayModel)
        {
            Name = name;
            Type = type;
            SmallThumbnailPath = smallThumbnailPath;
            _createDisplayModel = createDisplayModel;
        }

        public string Name { get; private set; }
        public string SmallThumbnailPath { get; private set; }
        public DisplayTypeEnum Type { get; private set; }

        /// <summary>
        /// Calls that factory each time, so what comes back depends wholly on the delegate
        /// supplied.
        /// </summary>
        public DisplayModel CreateDisplayModel()
        {
            return _createDisplayModel();
        }
    }
}
