/*
 * Dialog view model for entering a license key as five parts of five word characters each. SetKey
 * accepts a whole key with or without dashes, splits it and pushes each part through its KeyString
 * property, and each property change revalidates the full key through LicensingService.IsKeyValid
 * into IsValid. The Apply command installs the current parts through the licensing service, shows
 * a thank-you message and then sets DialogResult to true; the Purchase command only opens the
 * purchase page.
 */
using System;
using RentaZa.DAQami.Controls;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using RentaZa.DAQami.Service;
using Telerik.Windows.Controls;

namespace RentaZa.DAQami.ViewModels.LicensingViewModels
{
    public class KeyEntryViewModel : ViewModel
    {
        private const int KeyPartLength = 5;
        private const int KeyNumParts = 5;

        /// <summary>
        /// Matches exactly five groups of KeyPartLength word characters joined by single dashes,
        /// e.g. ABCDE-FGHIJ-KLMNO-PQRST-UVWXY; the doubled braces survive string.Format as a
        /// literal {5} quantifier.
        /// </summary>
        private static readonly Regex _keyWithDashesRegex = new Regex(string.Format("^(\\w{{{0}}})" // 1st group of num characers
                                                                                    + "\\-(\\w{{{0}}})" // 2nd group of num chars
                                                                                    + "\\-(\\w{{{0}}})"
                                                                                    + "\\-(\\w{{{0}}})"
                                                                                    + "\\-(\\w{{{0}}})$", // 5th group of num chars
                                                                      KeyPartLength));

        /// <summary>
        /// Matches one unbroken run of KeyPartLength * KeyNumParts = 25 word characters with
        /// nothing before or after.
        /// </summary>
        private static readonly Regex _keyWithoutDashesRegex = new Regex(string.Format(@"^\w{{{0}}}$", KeyPartLength * KeyNumParts));

        /// <summary>
        /// Backs KeyString0 to KeyString4; entries start null until set, and this same array is
        /// passed to IsKeyValid and InstallKey.
        /// </summary>
        private readonly String[] _keyParts = new String[KeyNumParts];

        private ICommand _purchaseButtonCommand;
        private ICommand _applyButtonCommand;
        private bool _isValid;
        private bool? _dialogResult;

        public KeyEntryViewModel()
        {
            // Computes IsValid once for the initial, unset parts before any property has been
            // assigned.
            UpdateKeyIsValid();
            _applyButtonCommand = new DelegateCommand(DoApplyCommand);
            _purchaseButtonCommand = new DelegateCommand(DoPurchaseCommand);
        }
        
        private void DoPurchaseCommand(object obj)
        {
            LicensingService.LaunchPurchasePage();
        }
        public ICommand PurchaseButtonCommand
        {
            get { return _purchaseButtonCommand; }
        }

        private void DoApplyCommand(object obj)
        {
            // Passes the live parts array, as currently entered, to the licensing service.
            App.Services.Licensing.InstallKey(_keyParts);

            RentaZa.DAQami.Controls.DAQamiMessageBox.Show(LocalizedResources.LocalizedKeyEntry.ThanksForPurchasing
                                 , LocalizedResources.LocalizedKeyEntry.ThanksTitle
                                 , MessageBoxButton.OK
                                 , MessageBoxImage.None);
            

            // Set last, after the message box call, raising a PropertyChanged notification for
            // DialogResult.
            this.DialogResult = true;
        }

        public ICommand ApplyButtonCommand
        {
            get { return _applyButtonCommand; }
        }

        /// <summary>
        /// Returns false and leaves the parts unchanged for null, empty or non-matching input; the
        /// dashed form is tried first.
        /// </summary>
        public bool SetKey(string key)
        {
            if (!string.IsNullOrEmpty(key))
            {
                if (_keyWithDashesRegex.IsMatch(key))
                {
                    // Since \w excludes '-', a dashed match always splits into exactly five parts.
                    var keyParts = key.Split('-');
                    return SetKeyParts(keyParts);
                }
                else if (_keyWithoutDashesRegex.IsMatch(key))
                {
                    var keyParts = new String[KeyNumParts];
                    for(var i = 0; i < KeyNumParts; i++)
                    {
                        // Cuts the 25 characters at offsets 0, 5, 10, 15 and 20, five characters
                        // each.
                        keyParts[i] = key.Substring(i * KeyPartLength, KeyPartLength);
                    }
                    return SetKeyParts(keyParts);
                }
            }
            return false;
        }


        private bool SetKeyParts(string[] keyParts)
        {
            // A wrong-length array is rejected before any part is assigned, so no partial update
            // happens.
            if( keyParts.Length != KeyNumParts )
            {
                return false;
            }

            for(var i = 0; i < KeyNumParts; i++)
            {
                // Each assignment revalidates on its own, so IsValid reflects the whole new key
                // only after the fifth part is set.
                SetKey(i, keyParts[i]);
            }

            return true;
        }

        private void SetKey(int keyIndex, string value)
        {
            switch (keyIndex)
            {
                case 0:
                    this.KeyString0 = value;
                    break;
                case 1:
                    this.KeyString1 = value;
                    break;
                case 2:
                    this.KeyString2 = value;
                    break;
                case 3:
                    this.KeyString3 = value;
                    break;
                case 4:
                    this.KeyString4 = value;
                    break;
                default:
                    // Only indexes 0 through 4 are valid; SetKeyParts passes no others.
                    throw new InvalidOperationException("Invalid keyIndex");
            }
        }

        private void UpdateKeyIsValid()
        {
            this.IsValid = LicensingService.IsKeyValid(_keyParts);
        }

        /// <summary>
        /// All five part properties follow this pattern: skip if unchanged, notify, then revalidate
        /// all parts together.
        /// </summary>
        public string KeyString0
        {
            get { return _keyParts[0]; }
            set
            {
                if (_keyParts[0] != value)
                {
                    _keyParts[0] = value;
                    OnPropertyChanged("KeyString0");
                    UpdateKeyIsValid();
                }
            }
        }

        public string KeyString1
        {
            get { return _keyParts[1]; }
            set
            {
                if (_keyParts[1] != value)
                {
                    _keyParts[1] = value;
                    OnPropertyChanged("KeyString1");
                    UpdateKeyIsValid();
                }
            }
        }

        public string KeyString2
        {
            get { return _keyParts[2]; }
            set
            {
                if (_keyParts[2] != value)
                {
                    _keyParts[2] = value;
                    OnPropertyChanged("KeyString2");
                    UpdateKeyIsValid();
                }
            }
        }

        public string KeyString3
        {
            get { return _keyParts[3]; }
            set
            {
                if (_keyParts[3] != value)
                {
                    _keyParts[3] = value;
                    OnPropertyChanged("KeyString3");
                    UpdateKeyIsValid();
                }
            }
        }

        public string KeyString4
        {
            get { return _keyParts[4]; }
            set
            {
                if (_keyParts[4] != value)
                {
                    _keyParts[4] = value;
                    OnPropertyChanged("KeyString4");
                    UpdateKeyIsValid();
                }
            }
        }

        public bool IsValid
        {
            get
            {
                return _isValid;
            }
            set
            {
                if (_isValid != value)
                {
                    _isValid = value;
                    OnPropertyChanged("IsValid");
                }
            }
        }

        public bool? DialogResult
        {
            get
            {
                return _dialogResult;
            }
            set
            {
                if (_dialogResult != value)
                {
                    _dialogResult = value;
                    OnPropertyChanged(() => DialogResult);
                }
            }
        }
    }
}
