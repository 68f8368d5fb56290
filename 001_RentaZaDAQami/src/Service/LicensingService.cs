/*
 * Decides whether the application's features are unlocked, either by a valid installed license key
 * or by a time-limited trial. ServiceLoadingCompleted must be called once the services exist. It
 * reads the key file, and when no valid key is found it reads or creates the trial end date and,
 * if time remains, starts a dispatcher timer that ends the trial on schedule. KeyInstalled and
 * TrialActive feed FeaturesUnlocked, and each setter cascades to the values that depend on it.
 * Keys are five groups of five characters, stored as five length-prefixed strings.
 */
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Service.Preferences;
using RentaZa.DAQami.Shared;
using RentaZa.DAQami.ViewModels;
using RentaZa.DAQami.Views.Licensing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;

namespace RentaZa.DAQami.Service
{
    public class LicensingService : DAQamiViewModelBase
    {
        /// <summary>
        /// Length of a new trial in days; also the bound beyond which a stored end date is
        /// rejected.
        /// </summary>
        const Double TRIAL_PERIOD_DAYS = 30;

        #region private fields

        private bool _trialActive;
        private bool _keyInstalled;
        private bool _featuresUnlocked;
        private string _installedKey;

        /// <summary>
        /// Set in ServiceLoadingCompleted; ActivateTrial and the timer handler dereference it, so
        /// they depend on that call having run first.
        /// </summary>
        private PreferencesService _prefsService;
        /// <summary>
        /// One row for each character of key groups two to five, 20 rows in all, matching the
        /// positions IsKeyValid walks; a null row means that position is not checked.
        /// </summary>
        private static char[][] ARRAYS = new char[][]
        {
            "KEY_TABLE_ROW_PLACEHOLDER".ToCharArray(),
            null,
            "KEY_TABLE_ROW_PLACEHOLDER".ToCharArray(),
            "KEY_TABLE_ROW_PLACEHOLDER".ToCharArray(),
            null,
            "KEY_TABLE_ROW_PLACEHOLDER".ToCharArray(),
            "KEY_TABLE_ROW_PLACEHOLDER".ToCharArray(),
            null,
            "KEY_TABLE_ROW_PLACEHOLDER".ToCharArray(),
            "KEY_TABLE_ROW_PLACEHOLDER".ToCharArray(),
            "KEY_TABLE_ROW_PLACEHOLDER".ToCharArray(),
            null,
            "KEY_TABLE_ROW_PLACEHOLDER".ToCharArray(),
            "KEY_TABLE_ROW_PLACEHOLDER".ToCharArray(),
            "KEY_TABLE_ROW_PLACEHOLDER".ToCharArray(),
            "KEY_TABLE_ROW_PLACEHOLDER".ToCharArray(),
            null,
            "KEY_TABLE_ROW_PLACEHOLDER".ToCharArray(),
            "KEY_TABLE_ROW_PLACEHOLDER".ToCharArray(),
            "KEY_TABLE_ROW_PLACEHOLDER".ToCharArray()
        };

        /// <summary>
        /// The key file lives in the per-user local application data folder.
        /// </summary>
        private static readonly String KEY_INSTALL_DIR = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Zennovik Electronic\DAQami");
        private static readonly String KEY_INSTALL_PATH = Path.Combine(KEY_INSTALL_DIR, "License.key");

        /// <summary>
        /// The trial date lives in the machine-wide common application data folder, so every user
        /// of the machine shares it.
        /// </summary>
        private static readonly String TRIAL_DATE_INSTALL_DIR = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"76599f9b-9792-498e-8261-cf43c11e10bb");
        private static readonly String TRIAL_DATE_INSTALL_PATH = Path.Combine(TRIAL_DATE_INSTALL_DIR, "info");

        #endregion //private fields

        #region construction

        public LicensingService()
        {
        }

        public void ServiceLoadingCompleted(ServiceContainer services)
        {
            _prefsService = services.Preferences;

            String key = GetInstalledKey();
            if (!String.IsNullOrEmpty(key))
            {
                KeyInstalled = true;
                InstalledKey = key;
            }
            else
            {
                KeyInstalled = false;
                InstalledKey = null;
                // TrialEndDate must be set before UpdateTrialActiveProperty, which compares it
                // with the current time.
                TrialEndDate = GetTrialEndDate();
                UpdateTrialActiveProperty();

                TimeSpan timeRemaining = TrialEndDate.Subtract(DateTime.Now);
                // The timer is started only when the trial still has time left.
                if (timeRemaining > TimeSpan.Zero)
                    CreateTrialActiveUpdateTimer(timeRemaining);
            }
        }

        /// <summary>
        /// A DispatcherTimer interval cannot exceed Int32.MaxValue milliseconds (about 24.8 days),
        /// so a longer wait is split into several ticks. For example, with 30 days remaining the
        /// first interval is about 24.8 days. At that tick about 5.2 days remain, which fits, so
        /// the interval becomes the exact remainder and the next tick ends the trial.
        /// </summary>
        private void CreateTrialActiveUpdateTimer(TimeSpan timeRemaining)
        {
            DispatcherTimer timer = new DispatcherTimer();
            if (timeRemaining.TotalMilliseconds > Int32.MaxValue)
                timer.Interval = TimeSpan.FromMilliseconds(Int32.MaxValue);
            else
                timer.Interval = timeRemaining;

            // Declared before it is assigned so the lambda can unsubscribe itself.
            EventHandler timerEventHandler = null;
            timerEventHandler = (_, __) =>
                {
                    // Remaining time is recomputed from the clock on each tick, not counted from
                    // intervals.
                    timeRemaining = TrialEndDate.Subtract(DateTime.Now);
                    if (timeRemaining <= TimeSpan.Zero)
                    {
                        timer.Stop();
                        timer.Tick -= timerEventHandler;

                        UpdateTrialActiveProperty();

                        // The dialog appears only when nothing unlocks the features and the user
                        // has not suppressed it.
                        if (!(TrialActive || KeyInstalled) && !_prefsService.SuppressTrialCompleteDialog.Value)
                            DialogManager.ShowDialog<TrialPeriodCompleteDialog>(Application.Current.MainWindow.DataContext);
                    }
                    else if (timeRemaining.TotalMilliseconds < Int32.MaxValue) // Require an additional timer timeout to go off before we actually hit the true trial end date
                        timer.Interval = timeRemaining;
                };
            timer.Tick += timerEventHandler;
            timer.Start();
        }

        #endregion //construction

        #region properties

        public DateTime TrialEndDate { get; private set; }

        private void UpdateTrialActiveProperty()
        {
            // The trial is never active once a key is installed.
            TrialActive = !KeyInstalled && TrialEndDate > DateTime.Now;
        }

        public Boolean TrialActive
        {
            get { return _trialActive; }
            private set
            {
                if (_trialActive != value)
                {
                    _trialActive = value;
                    OnPropertyChanged(() => TrialActive);

                    UpdateFeaturesUnlocked();
                }
            }
        }

        public Boolean KeyInstalled
        {
            get { return _keyInstalled; }
            private set
            {
                if (_keyInstalled != value)
                {
                    _keyInstalled = value;
                    OnPropertyChanged(() => KeyInstalled);

                    // Installing a key turns the trial off, which updates FeaturesUnlocked; the
                    // explicit call covers the case where TrialActive did not change, because its
                    // setter then does nothing.
                    UpdateTrialActiveProperty();
                    UpdateFeaturesUnlocked();
                }
            }
        }

        private void UpdateFeaturesUnlocked()
        {
            FeaturesUnlocked = KeyInstalled || TrialActive;
        }

        public Boolean FeaturesUnlocked
        {
            get { return _featuresUnlocked; }
            private set
            {
                if (_featuresUnlocked != value)
                {
                    _featuresUnlocked = value;
                    OnPropertyChanged("FeaturesUnlocked");
                }
            }
        }

        /// <summary>
        /// Returns the key in dashed form, or null when the file is missing, cannot be read, is too
        /// short (EndOfStreamException is an IOException) or holds an invalid key; any other
        /// exception propagates.
        /// </summary>
        private String GetInstalledKey()
        {
            try
            {
                if (!File.Exists(KEY_INSTALL_PATH))
                    return null;

                List<String> keyParts = new List<String>(5);
                using (BinaryReader binaryReader = new BinaryReader(File.OpenRead(KEY_INSTALL_PATH)))
                {
                    // Reads exactly five strings in the length-prefixed format that InstallKey
                    // writes.
                    for (int i = 0; i < 5; ++i)
                        keyParts.Add(binaryReader.ReadString());
                }

                String[] keyPartsArray = keyParts.ToArray();

                return IsKeyValid(keyPartsArray) ? BuildKeyString(keyPartsArray) : null;
            }
            catch (Exception ex)
            {
                if (ex is IOException || ex is UnauthorizedAccessException)
                    return null;
                throw;
            }
        }

        /// <summary>
        /// Returns the stored end date, or starts a new trial when the file is missing or cannot be
        /// read.
        /// </summary>
        private DateTime GetTrialEndDate()
        {
            try
            {
                if (!File.Exists(TRIAL_DATE_INSTALL_PATH))
                    return ActivateTrial();

                using (BinaryReader binaryReader = new BinaryReader(File.OpenRead(TRIAL_DATE_INSTALL_PATH)))
                {
                    // The file holds the end date as one Int64 tick count.
                    DateTime trialEndDate = new DateTime(binaryReader.ReadInt64());
                    // For example, with a 30-day trial a stored end date 40 days ahead fails this
                    // check.
                    if (trialEndDate > DateTime.Now.AddDays(TRIAL_PERIOD_DAYS))
                    {
                        // User has tampered with trial date - treat the trial as ended today
                        return DateTime.Now;
                    }

                    return trialEndDate;
                }
            }
            catch (Exception ex)
            {
                if (ex is IOException || ex is UnauthorizedAccessException)
                    return ActivateTrial();
                throw;
            }
        }

        /// <summary>
        /// Starts a trial ending TRIAL_PERIOD_DAYS from now and stores it; if the file cannot be
        /// written, the returned end date is the current time, so no trial time is granted.
        /// </summary>
        private DateTime ActivateTrial()
        {
            // Re-enable the trial complete dialog
            _prefsService.SuppressTrialCompleteDialog.Value = false;

            String installDirPath = Path.GetDirectoryName(TRIAL_DATE_INSTALL_PATH);
            if (!Directory.Exists(installDirPath))
                Directory.CreateDirectory(installDirPath);

            DateTime trialEndDate = DateTime.Now.AddDays(TRIAL_PERIOD_DAYS);

            try
            {
                using (BinaryWriter binaryWriter = new BinaryWriter(File.OpenWrite(TRIAL_DATE_INSTALL_PATH)))
                {
                    // Written as an Int64 tick count, the format GetTrialEndDate reads back.
                    binaryWriter.Write(trialEndDate.Ticks);
                }

                return trialEndDate;
            }
            catch (Exception ex)
            {
                if (ex is IOException || ex is UnauthorizedAccessException)
                    return DateTime.Now; // Default to today if we can't access the file
                throw;
            }
        }

        /// <summary>
        /// An invalid key is ignored: nothing is written and no property changes. Valid parts are
        /// stored as passed in, without uppercasing.
        /// </summary>
        public void InstallKey(String[] keyParts)
        {
            if (IsKeyValid(keyParts))
            {
                if (!Directory.Exists(KEY_INSTALL_DIR))
                    Directory.CreateDirectory(KEY_INSTALL_DIR);

                using (BinaryWriter binaryWriter = new BinaryWriter(File.OpenWrite(KEY_INSTALL_PATH)))
                {
                    foreach (String part in keyParts)
                        binaryWriter.Write(part);
                }

                KeyInstalled = true;
                InstalledKey = BuildKeyString(keyParts);
            }
        }

        /// <summary>
        /// Joins the parts with dashes; for example, parts ABCDE and FGHJK give ABCDE-FGHJK.
        /// </summary>
        private String BuildKeyString(String[] keyParts)
        {
            StringBuilder fullKeyString = new StringBuilder();
            foreach (String keyPart in keyParts)
            {
                fullKeyString.Append(keyPart);
                if (keyPart != keyParts.Last())
                    fullKeyString.Append("-");
            }
            return fullKeyString.ToString();
        }

        /// <summary>
        /// The key's shape is checked first, then its alphabet. After that, each character of
        /// groups two to five is checked against a table row, at an index drawn from a
        /// pseudo-random sequence seeded by the first group.
        /// </summary>
        public static Boolean IsKeyValid(String[] keyParts)
        {
            // Ensure the length of the key part array and also that each key is 5 chars long
            if (keyParts == null || keyParts.Length != 5 || keyParts.Any(part => part == null || part.Length != 5))
                return false;

            // Everything must be uppercase, ensure the key is uppercase
            String[] uppercaseParts = new String[5];
            // Lowercase input is accepted because every later check uses the uppercased copy.
            for (int i = 0; i < 5; ++i)
                uppercaseParts[i] = keyParts[i].ToUpper();

            if (uppercaseParts.Any(part => part.Any(ch => !"ABCDEFGHJKLMNPQRSTUVWXYZ23456789".Contains(ch))))
                return false;

            String mainKeyPart = uppercaseParts[0];

            // The first group's decoded value seeds Random, so one first group always produces the
            // same sequence of draws.
            Int32 intValue = KeyBaseCoder.DecodeInt32(mainKeyPart);

            Random random = new Random(intValue);
            // Advances once per character across groups two to five, running from 0 to 19 to match
            // the 20 table rows.
            Int32 arrayIndex = 0;
            for (int i = 1; i < 5; ++i)
            {
                String part = uppercaseParts[i];
                foreach (Char ch in part)
                {
                    // A value is drawn at every position, including those with a null row, so
                    // skipping a row does not shift later draws.
                    Int32 nextRandomValue = random.Next();
                    Char[] array = ARRAYS[arrayIndex];
                    if (array != null)
                    {
                        // Random.Next() is never negative, so the modulo always gives an index
                        // inside the row.
                        if (ch != array[nextRandomValue % array.Length])
                            return false;
                    }
                    ++arrayIndex;
                }
            }

            return true;
        }

        public static void LaunchPurchasePage()
        {
            BrowserLauncher.OpenURL(SharedConstants.CompanyInfo.PURCHASE_URL);
        }

        /// <summary>
        /// Holds the dashed form built by BuildKeyString, or null when no key is installed.
        /// </summary>
        public String InstalledKey
        {
            get { return _installedKey; }
            set
            {
                if (_installedKey != value)
                {
                    _installedKey = value;
                    OnPropertyChanged(() => InstalledKey);
                }
            }
        }

        #endregion //properties
    }
}
