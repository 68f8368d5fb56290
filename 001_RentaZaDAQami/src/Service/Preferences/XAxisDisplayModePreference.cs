/*
 * Persists the x-axis display mode under a fixed name in the Display category. It writes its own
 * Val tokens instead of the enum member names that EnumPreference would use. Serialize and
 * Deserialize are inverses for the three listed modes, and anything else maps to relative time.
 * Existing files depend on these token strings.
 */
using RentaZa.DAQami.ViewModels.Displays;

namespace RentaZa.DAQami.Service.Preferences
{
    public class XAxisDisplayModePreference : EnumPreference<XAxisDisplayModes>
    {
        /// <summary>
        /// Same text as PrefNames.XAxisDisplayMode in PreferencesService.
        /// </summary>
        private const string NAME = "PrefXAxisDisplayMode";

        public const string ABSOLUTE_TIME = "ValAbsoluteTime";
        public const string RELATIVE_TIME = "ValRelativeTime";
        public const string SAMPLE_COUNT = "ValSampleCount";

        public XAxisDisplayModePreference()
            : base(PreferenceCategory.Display, NAME, XAxisDisplayModes.RelativeTime)
        {
        }

        protected override string Serialize()
        {
            switch (this.Value)
            {
                case XAxisDisplayModes.AbsoluteTime:
                    return ABSOLUTE_TIME;
                case XAxisDisplayModes.RelativeTime:
                    return RELATIVE_TIME;
                case XAxisDisplayModes.SampleCount:
                    return SAMPLE_COUNT;
                // Any other enum value is saved as relative time.
                default:
                    return RELATIVE_TIME;
            }
        }

        protected override void Deserialize(string value)
        {
            switch (value)
            {
                case ABSOLUTE_TIME:
                    this.Value = XAxisDisplayModes.AbsoluteTime;
                    break;
                case RELATIVE_TIME:
                    this.Value = XAxisDisplayModes.RelativeTime;
                    break;
                case SAMPLE_COUNT:
                    this.Value = XAxisDisplayModes.SampleCount;
                    break;
                // Unknown tokens, including bare enum member names, load as DefaultValue, which is
                // RelativeTime.
                default:
                    this.Value = this.DefaultValue;
                    break;
            }
        }
    }
}
