using System;

namespace RentaZa.DAQami.DataFiles
{
    /// <summary>
    /// A property the data file must carry (one of <see cref="TdmsFileTags"/>) is missing or invalid.
    /// </summary>
    public class TdmsFilePropertyException : Exception
    {
        public TdmsFilePropertyException(string tagName)
            : base("The data file property '" + tagName + "' is missing or invalid.")
        {
            TagName = tagName;
        }

        public string TagName { get; private set; }
    }
}
