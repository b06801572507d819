using System;

using Microsoft.Win32;

using DAEIOBoard;

using HelperLibrary;

using TwainDotNet;

namespace KioskTray
{
    /// <summary>
    /// Settings are read from the registry on every access and never cached, so outside edits take
    /// effect on the next read.
    /// </summary>
    public static class ProgramSettings {

        private static DAEncryption daEnc = new DAEncryption();

        #region Constants >>> 
        private const string ebRegistryKey = @"HKEY_CURRENT_USER\Software\Sytaria\EIOBoardKiosk";
        public static string EBRegistryKey {
            get {
                return ebRegistryKey;
            }
        }
        #endregion
        #region Variables >>> 
        public static bool SuppressConnectionErrors {
            get {
                return AdvConvert.ToBoolean(GetRegistrySettingValue("SuppressConnectionErrors", true));
            }
            set {
                // Writes only on change, so an unchanged value, or a default that was never
                // stored, is not written.
                if (SuppressConnectionErrors != value) {
                    SetRegistrySettingValue("SuppressConnectionErrors", value);
                }
            }
        }
        public static bool SuppressMessages {
            get {
                return AdvConvert.ToBoolean(GetRegistrySettingValue("SuppressMessages", true));
            }
            set {
                if (SuppressMessages != value) {
                    SetRegistrySettingValue("SuppressMessages", value);
                }
            }
        }

        public static bool EnableIDCardScanner {
            get {
                return AdvConvert.ToBoolean(GetRegistrySettingValue("EnableIDCardScanner", false));
            }
            set {
                if (EnableIDCardScanner != value) {
                    SetRegistrySettingValue("EnableIDCardScanner", value);
                }
            }
        }
        public static bool EnableLogging {
            get {
                return AdvConvert.ToBoolean(GetRegistrySettingValue("EnableLogging", true));
            }
            set {
                if (EnableLogging != value) {
                    SetRegistrySettingValue("EnableLogging", value);
                }
            }
        }
        #region ID Card Scanner Settings
        public static string IDCardScannerSourceName {
            get {
                return Convert.ToString(GetRegistrySettingValue("IDCardScannerSourceName", ""));
            }
            set {
                if (IDCardScannerSourceName != value) {
                    SetRegistrySettingValue("IDCardScannerSourceName", value);
                }
            }
        }



        public static ColourSetting IDCardScannerColorSetting {
            get {
                // A stored string such as "2" is converted too, because the setter writes the
                // value as a string.
                int colorVal = Convert.ToInt32(GetRegistrySettingValue("IDCardScannerColorSetting", (int)ColourSetting.GreyScale));
                // Negative values fall back to GreyScale. Values beyond the enum range pass
                // through unchecked.
                if (colorVal < 0) return ColourSetting.GreyScale;
                return (ColourSetting)colorVal;
            }
            set {
                if (IDCardScannerColorSetting != value) {
                    SetRegistrySettingValue("IDCardScannerColorSetting", ((int)value).ToString());
                }
            }
        }
        public static int IDCardScannerDpi {
            get {
                // 300 dpi is used when the value is absent.
                return Convert.ToInt32(GetRegistrySettingValue("IDCardScannerDpi", 300));
            }
            set {
                if (IDCardScannerDpi != value) {
                    SetRegistrySettingValue("IDCardScannerDpi", value);
                }
            }
        }
        #endregion
        #endregion
        #region Methods >>>
        private static object GetRegistrySettingValue(string settingName, object defaultValue = null, bool encrypted = false) {
            // A missing key or value gives null, so the default is used.
            object retval = Registry.GetValue(EBRegistryKey, settingName, null) ?? defaultValue;

            if (encrypted) {
                byte[] bytes = retval as byte[];
                // Only byte arrays are decrypted; any other stored type is returned unchanged.
                if (bytes != null) {
                    retval = daEnc.Decrypt(bytes);
                }
            }

            return retval;
        }

        private static void SetRegistrySettingValue(string settingName, object objValue, bool encrypted = false) {
            if (encrypted) {
                objValue = daEnc.Encrypt(Convert.ToString(objValue));
            }
            // Bools are stored as 1/0, which AdvConvert.ToBoolean reads back in the getters.
            if (objValue is bool) {
                objValue = (bool)objValue ? 1 : 0;
            }
            Registry.SetValue(EBRegistryKey, settingName, objValue);
        }
        #endregion
    }

}
