/*
 * Holds every application preference as a public field, loads their saved values from an XML file
 * when constructed and writes them all back on SavePreferences or Dispose. The constructor builds
 * each preference with its category, name and default, then collects them by reflection into one
 * list that loading and saving both walk. Loading maps each category element to a
 * PreferenceCategory and hands each child element to the preference whose category and name match.
 * Saving groups preferences by category and lets each write its own elements. Since category and
 * name together identify a preference, two preferences may share a name only across categories.
 */
using RentaZa.DAQami.DataExporters;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Shared.Collections;
using RentaZa.DAQami.ViewModels.Displays;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml;
using System.Xml.Linq;

namespace RentaZa.DAQami.Service.Preferences
{
    public class PreferencesService : IDisposable
    {
        #region Fields

        /// <summary>
        /// Root element name, used both when reading and when writing the file.
        /// </summary>
        private const string ROOT_ELEMENT_NAME = "Preferences";

        /// <summary>
        /// Settings file location shared by every instance; its folder is created in the
        /// constructor.
        /// </summary>
        private static readonly string _filePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "Zennovik Electronic",
            "daqami.mcfg");

        /// <summary>
        /// Static initializers run in textual order, so this must stay above the folder path built
        /// from it, or Path.Combine would receive null.
        /// </summary>
        private static readonly string _productName = Util.GetAssemblyProperty<AssemblyProductAttribute>().Product;

        private static readonly string _myDocumentsDAQamiFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "Zennovik Electronic",
            _productName);

        /// <summary>
        /// Default log file path; the % tokens are kept literally in the stored string.
        /// </summary>
        private static readonly string _defaultLoggerDestination = Path.Combine(_myDocumentsDAQamiFolder, @"%Y%M%D_%T.tdms");

        /// <summary>
        /// Every public instance field of an IPreference type, gathered once in the constructor and
        /// searched linearly while loading.
        /// </summary>
        private readonly IReadOnlyList<IPreference> _allPreferences;
        #endregion

        #region PreferenceNames
        /// <summary>
        /// Element names used in the file; Precision, UseRelativeTime, DoubleQuotesAroundValues,
        /// DecimalFormat and Separator each serve two categories, which works because lookups also
        /// match the category.
        /// </summary>
        private static class PrefNames
        {
            public const string ShowToolTips = @"PrefShowTooltips";
            public const string LoggerMode = @"LoggerMode";
            public const string ExportLocation = @"ExportLocation";
            public const string LoggerDestination = @"LoggerDestination";
            public const string SuppressTrialCompleteDialog = @"SuppressTrialCompleteDialog";
            public const string DefaultConfigFilePath = @"DefaultConfigFilePath";
            public const string DefaultDisplayTheme = @"PrefDisplayTheme";
            public const string XAxisDisplayMode = @"PrefXAxisDisplayMode";

            /// <summary>
            /// A list preference's count name and item prefix must differ, because item elements
            /// are written beside the count element.
            /// </summary>
            public const string MruCfgCount = @"MRU-spc-CFG-spc-Count";
            public const string MruCfgName = @"MRU_Cfg_Name_";
            public const string MruDatCount = @"MRU-spc-DAT-spc-Count";
            public const string MruDatName = @"MRU_Dat_Name_";

            public const string Mode = @"Mode";
            public const string Precision = @"Precision";
            public const string UseRelativeTime = @"UseRelativeTime";
            public const string DoubleQuotesAroundValues = @"DoubleQuotesAroundValues";
            public const string DecimalFormat = @"DecimalFormat";
            public const string Separator = @"Separator";
        }
        #endregion

        public readonly ShowHidePreference ShowToolTips;
        public readonly EnumPreference<DataLoggerMode> LoggerMode;
        public readonly StringPreference ExportLocation;
        public readonly StringPreference LoggerDestination;
        public readonly BooleanPreference SuppressTrialCompleteDialog;
        public readonly StringPreference DefaultConfigFilePath;

        public readonly WindowLocationPreference WindowLocation;
        public readonly MappedValuePreference<DisplayTheme> DefaultDisplayTheme;
        public readonly XAxisDisplayModePreference XAxisDisplayMode;

        public readonly StringListPreference MruCfg;
        public readonly StringListPreference MruDat;

        /// <summary>
        /// The auto-export and manual-export groups use the same element names but separate
        /// categories, so each pair is stored independently.
        /// </summary>
        public readonly EnumPreference<AutoExportMode> AutoExport;
        public readonly PrimitivePreference<int> AutoExportPrecision;
        public readonly BooleanPreference AutoExportUseRelativeTime;
        public readonly BooleanPreference AutoExportDoubleQuotesAroundValues;
        public readonly EnumPreference<DecimalFormat> AutoExportDecimalSeparator;
        public readonly EnumPreference<SeparatorType> AutoExportValueSeparator;

        public readonly PrimitivePreference<int> ExportPrecision;
        public readonly BooleanPreference ExportUseRelativeTime;
        public readonly BooleanPreference ExportDoubleQuotesAroundValues;
        public readonly EnumPreference<DecimalFormat> ExportDecimalSeparator;
        public readonly EnumPreference<SeparatorType> ExportSeparator;

        public PreferencesService() {
            this.ShowToolTips = new ShowHidePreference(PreferenceCategory.General, PrefNames.ShowToolTips, true);
            this.LoggerMode = new EnumPreference<DataLoggerMode>(PreferenceCategory.General, PrefNames.LoggerMode, DataLoggerMode.CreateNewFile);
            this.ExportLocation = new StringPreference(PreferenceCategory.General, PrefNames.ExportLocation, _myDocumentsDAQamiFolder);
            this.LoggerDestination = new StringPreference(PreferenceCategory.General, PrefNames.LoggerDestination, _defaultLoggerDestination);
            this.SuppressTrialCompleteDialog = new BooleanPreference(PreferenceCategory.General, PrefNames.SuppressTrialCompleteDialog, false);
            this.DefaultConfigFilePath = new StringPreference(PreferenceCategory.General, PrefNames.DefaultConfigFilePath, _myDocumentsDAQamiFolder);

            // WindowLocation and XAxisDisplayMode choose their own category and name.
            this.WindowLocation = new WindowLocationPreference();
            // Maps stored tokens to theme objects in both directions; a token not listed here
            // loads as LightTheme.
            var defaultDisplayThemeMap = new TwoWayDictionary<string, DisplayTheme>() {
                new KeyValuePair<string, DisplayTheme>("ValLight", DisplayThemes.LightTheme),
                new KeyValuePair<string, DisplayTheme>("ValDark", DisplayThemes.DarkTheme)
            };
            this.DefaultDisplayTheme = new MappedValuePreference<DisplayTheme>(PreferenceCategory.Display, PrefNames.DefaultDisplayTheme, defaultDisplayThemeMap, DisplayThemes.LightTheme);
            this.XAxisDisplayMode = new XAxisDisplayModePreference();

            this.MruCfg = new StringListPreference(PreferenceCategory.GettingStarted, PrefNames.MruCfgCount, PrefNames.MruCfgName);
            this.MruDat = new StringListPreference(PreferenceCategory.GettingStarted, PrefNames.MruDatCount, PrefNames.MruDatName);

            this.AutoExport = new EnumPreference<AutoExportMode>(PreferenceCategory.AutoExport, PrefNames.Mode, AutoExportMode.AlwaysAsk);
            this.AutoExportPrecision = new PrimitivePreference<int>(PreferenceCategory.AutoExport, PrefNames.Precision, 3);
            this.AutoExportUseRelativeTime = new BooleanPreference(PreferenceCategory.AutoExport, PrefNames.UseRelativeTime, false);
            this.AutoExportDoubleQuotesAroundValues = new BooleanPreference(PreferenceCategory.AutoExport, PrefNames.DoubleQuotesAroundValues, true);
            this.AutoExportDecimalSeparator = new EnumPreference<DecimalFormat>(PreferenceCategory.AutoExport, PrefNames.DecimalFormat, DecimalFormat.WindowsSetting);
            this.AutoExportValueSeparator = new EnumPreference<SeparatorType>(PreferenceCategory.AutoExport, PrefNames.Separator, SeparatorType.WindowsSetting);

            this.ExportPrecision = new PrimitivePreference<int>(PreferenceCategory.ManualExport, PrefNames.Precision, 3);
            this.ExportUseRelativeTime = new BooleanPreference(PreferenceCategory.ManualExport, PrefNames.UseRelativeTime, false);
            this.ExportDoubleQuotesAroundValues = new BooleanPreference(PreferenceCategory.ManualExport, PrefNames.DoubleQuotesAroundValues, true);
            this.ExportDecimalSeparator = new EnumPreference<DecimalFormat>(PreferenceCategory.ManualExport, PrefNames.DecimalFormat, DecimalFormat.WindowsSetting);
            this.ExportSeparator = new EnumPreference<SeparatorType>(PreferenceCategory.ManualExport, PrefNames.Separator, SeparatorType.WindowsSetting);

            // Must run after every field above is assigned, or the unassigned preference would be
            // collected as null.
            var allFields = typeof(PreferencesService).GetFields(BindingFlags.Public | BindingFlags.Instance);
            List<IPreference> allPreferences = new List<IPreference>();
            // GetFields does not guarantee declaration order, so the order of elements inside a
            // category in the saved file can vary.
            foreach (var field in allFields)
            {
                if (typeof(IPreference).IsAssignableFrom(field.FieldType))
                {
                    allPreferences.Add((IPreference)field.GetValue(this));
                }
            }
            this._allPreferences = allPreferences;

            // Created here because SavePreferences writes into this folder without checking that
            // it exists.
            if (!Directory.Exists(Path.GetDirectoryName(_filePath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
            }

            // Runs last, so values read from the file overwrite the defaults set above.
            LoadPreferences();
        }

        /// <summary>
        /// Returns the first preference matching both category and name; including the category
        /// keeps the shared export names apart.
        /// </summary>
        private bool TryGetPreference(PreferenceCategory category, string name, out IPreference result)
        {
            foreach (var item in this._allPreferences)
            {
                if (item.Category == category &&
                    item.Name == name)
                {
                    result = item;
                    return true;
                }
            }

            result = null;
            return false;
        }

        private void LoadPreferences()
        {
            // With no file, every preference keeps its default.
            if (File.Exists(_filePath))
            {
                XDocument doc;
                // DTDs are skipped and no external resolver is used while reading. Only
                // XmlException is caught below, so I/O errors reach the caller.
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                try
                {
                    using (XmlReader reader = XmlReader.Create(_filePath, settings))
                    {
                        doc = XDocument.Load(reader);
                    }
                }
                catch (XmlException)
                {
                    // A malformed file leaves every preference at its default.
                    return;
                }
                // A document with a different root element name is ignored entirely.
                XElement rootElement = doc.Element(ROOT_ELEMENT_NAME);
                if (rootElement != null)
                {
                    var allCategories = GetCategoryElements(rootElement);
                    foreach (var category in allCategories)
                    {
                        // An unrecognized category name becomes Unknown, and its values are then
                        // skipped unless some preference reports that category.
                        PreferenceCategory categoryEnum = this.GetCategoryEnum(category.Name.ToString());
                        var values = category.Elements();
                        // Every child is offered, including list items such as MRU_Cfg_Name_0;
                        // these match no preference name and are ignored here, because the list
                        // reads them through its count element.
                        foreach (var value in values)
                        {
                            this.ParseSetting(categoryEnum, category, value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The category element is passed along so list preferences can find their item siblings.
        /// </summary>
        private void ParseSetting(PreferenceCategory category, XElement catElement, XElement valueElement)
        {
            IPreference preference;
            if (this.TryGetPreference(category, valueElement.Name.ToString(), out preference))
            {
                preference.Deserialize(catElement, valueElement);
            }
        }

        /// <summary>
        /// If we are using a newer version of DAQami which adds categories, those reside as elements and the 
        /// values corresponding to those categories are stored in different elements with the "Cat" deleted, like
        /// "CatGeneral" and "General", this is why we do the comparison below.
        /// This method checks to see if the element is a category (and not a value under a category) by checking to 
        /// see if the element name does not start with "Cat" and if it does that a corresponding element name without
        /// the "Cat" prefix is not present in the file.
        /// </summary>
        /// <returns>The collection of elements representing categories</returns>
        private IEnumerable<XElement> GetCategoryElements(XElement rootElement)
        {
            List<XElement> results = new List<XElement>();
            var allElements = rootElement.Elements();
            if (allElements != null)
            {
                foreach (var element in allElements)
                {
                    var name = element.Name.ToString();
                    // Example: with both CatGeneral and General present only General is returned,
                    // while a lone CatDisplay is returned and maps to Display.
                    if (name.StartsWith("Cat"))
                    {
                        var possibleNonCat = name.Remove(0, "Cat".Length); // when categories stored as elements, the corresponding value elements have "Cat" removed 
                        if (rootElement.Element(possibleNonCat) == null)
                        {
                            results.Add(element);
                        }
                    }
                    else
                    {
                        results.Add(element);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Reverses GetCategoryName: the three Cat names are special-cased, and any other name must
        /// equal an enum member such as AutoExport.
        /// </summary>
        private PreferenceCategory GetCategoryEnum(string name)
        {
            switch (name)
            {
                case "CatDisplay":
                    return PreferenceCategory.Display;
                case "CatGeneral":
                    return PreferenceCategory.General;
                case "CatGettingStarted":
                    return PreferenceCategory.GettingStarted;
                default:
                    break;
            }

            PreferenceCategory result;
            // Also accepts the unprefixed forms, so an element named General maps to General.
            if (Enum.TryParse<PreferenceCategory>(name, out result))
            {
                return result;
            }

            return PreferenceCategory.Unknown;
        }

        /// <summary>
        /// General, Display and GettingStarted get the Cat prefix; other categories are written
        /// under their enum name, so ManualExport is saved as a ManualExport element.
        /// </summary>
        private string GetCategoryName(PreferenceCategory category)
        {
            switch (category)
            {
                case PreferenceCategory.General:
                    return @"CatGeneral";
                case PreferenceCategory.Display:
                    return @"CatDisplay";
                case PreferenceCategory.GettingStarted:
                    return @"CatGettingStarted";
                default:
                    return category.ToString();
            }
        }

        /// <summary>
        /// Disposing saves, so settings reach the file when the owner is disposed.
        /// </summary>
        public void Dispose()
        {
            this.SavePreferences();
        }

        /// <summary>
        /// Rebuilds the whole document from current values and overwrites the file; nothing from
        /// the old file is kept.
        /// </summary>
        public void SavePreferences()
        {
            XDocument doc = new XDocument();
            XElement prefRoot = new XElement(ROOT_ELEMENT_NAME);
            // Categories are written in enum declaration order, and a category with no preferences
            // gets no element.
            foreach (PreferenceCategory category in Enum.GetValues(typeof(PreferenceCategory)).Cast<PreferenceCategory>())
            {
                var allPrefsOfCat = this._allPreferences.Where(item => item.Category == category);
                if (allPrefsOfCat.Any())
                {
                    var catNameElement = new XElement(this.GetCategoryName(category));
                    foreach (var item in allPrefsOfCat)
                    {
                        item.Serialize(catNameElement);
                    }

                    prefRoot.Add(catNameElement);
                }
            }

            doc.Add(prefRoot);
            doc.Save(_filePath);
        }
    }
}
