/*
 * Client for the validation web service and for a registry copy of the installation record.
 * StartSession builds an InstallationInfo for this machine, gets a history id from the service,
 * validates the registration code, and only then keeps the record. UpdateInstallStatus and
 * SaveInstallationInfoToRegistry rely on that kept record. DeviceID is computed once and cached,
 * reusing the ID stored in the registry when enough hardware still matches it. Service arguments,
 * service replies and the registry value are TripleDES-encrypted text written as lowercase hex by
 * the Encrypt and Decrypt pair.
 */
using HelperLibrary;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using EBInstaller.TrialWebService;

namespace EBInstaller
{
    public class InstallationSession : IDisposable
    {
        /// <summary>
        /// Default service address, used when the constructor is given a null or empty one.
        /// </summary>
        public static string EBValidationService = "http://www.product-portal.example/ValidationService/ValidationService.asmx";
        /// <summary>
        /// Registry key path that holds the encrypted record. The value name comes from
        /// InstallationInfoKeyValue.
        /// </summary>
        public static string InstallationInfoKeyName = @"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows\CurrentVersion";

        // Placeholder key material; set to the real 24-byte key.
        protected static byte[] ENC_Key = new byte[24];
        /// <summary>
        /// This array serves both as the salt-like argument to key derivation and as the cipher IV.
        /// Encrypt and Decrypt therefore need the same key and IV to round-trip.
        /// </summary>
        protected static byte[] ENC_IV = new byte[] { 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0 };

        private EBInterfaces ebInterface;
        private InstallationInfo installationInfo;
        private ValidationService vService;
        private string deviceID;
        /// <summary>
        /// History id returned by AddInstallStatus. It survives a StartSession whose validation
        /// throws, so a retry reuses it, and only CloseSession clears it.
        /// </summary>
        private long? lastInstallationHistorySys;

        public InstallationInfo InstallationInfo
        {
            get { return installationInfo; }
            protected set { installationInfo = value; }
        }

        public string TrialWebserviceURL { get { return vService.Url; } }
        /// <summary>
        /// Each interface gets its own registry value; for example, interface value 2 gives EB2.
        /// </summary>
        public string InstallationInfoKeyValue { get { return string.Format("EB{0}", (int)EBInterface); } }

        public EBInterfaces EBInterface
        {
            get { return ebInterface; }
            protected set { ebInterface = value; }
        }

        /// <summary>
        /// A session counts as open exactly while a validated record is held.
        /// </summary>
        public virtual bool IsSessionOpened
        {
            get { return InstallationInfo != null; }
        }

        public InstallationSession(EBInterfaces ebInterface)
            : this(ebInterface, null)
        {
        }

        /// <summary>
        /// A null or empty URL falls back to EBValidationService. The proxy's Url is overwritten
        /// only when it differs.
        /// </summary>
        public InstallationSession(EBInterfaces ebInterface, string trialWebserviceURL)
        {
            if (string.IsNullOrEmpty(trialWebserviceURL))
                trialWebserviceURL = EBValidationService;

            EBInterface = ebInterface;
            vService = new ValidationService();
            if (vService.Url != trialWebserviceURL && !string.IsNullOrEmpty(trialWebserviceURL))
            {
                vService.Url = trialWebserviceURL;
            }
        }

        /// <summary>
        /// Order matters. The history id must exist before the record is completed, and
        /// InstallationInfo is assigned only after ValidateKey returns, so a rejected code leaves
        /// the session closed.
        /// </summary>
        public virtual void StartSession(string registrationCode, Version ebAappVersion)
        {
            if (IsSessionOpened)
                CloseSession();

            var instInfo = new InstallationInfo();

            if (lastInstallationHistorySys == null)
                lastInstallationHistorySys = AddInstallStatus();
            FillMyInfo(instInfo, ebAappVersion);
            instInfo.InstallationHistorySys = (long)lastInstallationHistorySys;
            instInfo.RegistrationCode = registrationCode;

            ValidateKey(instInfo, registrationCode);
            InstallationInfo = instInfo;
        }

        protected virtual void FillMyInfo(InstallationInfo instInfo, Version ebAappVersion)
        {
            if (instInfo == null)
                return;

            instInfo.DeviceID = DeviceID;
            instInfo.ComputerName = Environment.MachineName;
            instInfo.UserName = Environment.UserName;
            // Joins the major and minor numbers with a 0 instead of a dot; for example, 6.1 gives
            // 601 and 10.0 gives 1000.
            instInfo.OSVersion = Environment.OSVersion.Version.ToString(2).Replace(".", "0");
            instInfo.WindowsKey = Convert.ToString(WindowsKeyDecoder.GetValue(RegistryHive.LocalMachine, @"Software\MICROSOFT\WINDOWS NT\CurrentVersion", "ProductID"));
            instInfo.EBVersion = ebAappVersion;
        }

        /// <summary>
        /// When the registry holds an earlier ID, that ID is kept unchanged if at least two of the
        /// CPU, disk and MAC lists have an entry contained in it. Otherwise the parts are chosen
        /// again, preferring entries found in the old ID. A hardware query that throws is traced,
        /// and its list stays empty.
        /// </summary>
        public virtual string DeviceID
        {
            get
            {
                if (deviceID == null)
                {
                    string cpuId = null;
                    string hdSerial = null;
                    string macAddress = null;
                    string oldDId = null;
                    string oldDIdUpper = null;
                    List<string> cpuIds = new List<string>();
                    List<string> hdSerials = new List<string>();
                    List<string> macAddresses = new List<string>();

                    if (GetRegistryInstallationInfo() != null)
                    {
                        oldDId = GetRegistryInstallationInfo().DeviceID;
                        if (oldDId != null)
                            oldDIdUpper = oldDId.ToUpper();
                    }

                    try
                    {
                        cpuIds = HardwareInfo.GetCPUIds();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(AdvMessageBox.PrintExceptionRec(ex));
                    }

                    try
                    {
                        hdSerials = HardwareInfo.GetHardDiskSerials();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(AdvMessageBox.PrintExceptionRec(ex));
                    }

                    try
                    {
                        macAddresses = HardwareInfo.GetMacAddresses(null);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(AdvMessageBox.PrintExceptionRec(ex));
                    }

                    if (!string.IsNullOrEmpty(oldDId))
                    {
                        int iCheckCount = 0;
                        foreach (var item in cpuIds)
                        {
                            // The test is a case-insensitive substring check, and only the first
                            // match in each list counts.
                            if (oldDIdUpper.Contains(item.ToUpper()))
                            {
                                cpuId = item;
                                iCheckCount += 1;
                                break;
                            }
                        }

                        foreach (var item in hdSerials)
                        {
                            if (oldDIdUpper.Contains(item.ToUpper()))
                            {
                                hdSerial = item;
                                iCheckCount += 1;
                                break;
                            }
                        }

                        foreach (var item in macAddresses)
                        {
                            if (oldDIdUpper.Contains(item.ToUpper()))
                            {
                                macAddress = item;
                                iCheckCount += 1;
                                break;
                            }
                        }

                        // Example: the CPU and MAC are found in the old ID but the disk is not.
                        // The count is 2, so the old ID is kept although the disk changed.
                        if (iCheckCount >= 2)
                        {
                            deviceID = oldDId;
                            return deviceID;
                        }

                        // With fewer than two matches, missing parts fall back to the first entry.
                        // The following loop can then try each adapter to rebuild the old ID
                        // exactly.
                        if (string.IsNullOrWhiteSpace(cpuId) && cpuIds.Count > 0)
                            cpuId = cpuIds[0];
                        if (string.IsNullOrWhiteSpace(hdSerial) && hdSerials.Count > 0)
                            hdSerial = hdSerials[0];

                        foreach (var item in macAddresses)
                        {
                            // An exact rebuild selects the adapter the old ID was built from,
                            // which matters when several adapters are present.
                            if (oldDId == GenerateDeviceId(cpuId, hdSerial, item))
                            {
                                macAddress = item;
                                break;
                            }
                        }
                    }

                    // Covers the path with no old ID and any part still unset. An empty list
                    // leaves its part null, which GenerateDeviceId treats as empty.
                    if (string.IsNullOrWhiteSpace(cpuId) && cpuIds.Count > 0)
                        cpuId = cpuIds[0];
                    if (string.IsNullOrWhiteSpace(hdSerial) && hdSerials.Count > 0)
                        hdSerial = hdSerials[0];
                    if (string.IsNullOrEmpty(macAddress) && macAddresses.Count > 0)
                        macAddress = macAddresses[0];

                    deviceID = GenerateDeviceId(cpuId, hdSerial, macAddress);
                }

                return deviceID;
            }
        }

        /// <summary>
        /// Concatenates the trimmed CPU ID, the disk serial with dashes removed, and the MAC, then
        /// truncates to 50 characters. Example: "ABC", "12-34" and "001122" give "ABC1234001122".
        /// </summary>
        private static string GenerateDeviceId(string cpuId, string hdSerial, string macAddress)
        {
            var devId = string.Format("{0}{1}{2}",
                (cpuId ?? string.Empty).Trim(),
                (hdSerial ?? string.Empty).Trim().Replace("-", string.Empty),
                (macAddress ?? string.Empty).Trim());

            if (devId.Length <= 50)
                return devId;
            return devId.Substring(0, 50);
        }

        protected virtual long AddInstallStatus()
        {
            // Returns the new history id. The text sent is a fixed encrypted marker and carries no
            // machine data.
            return vService.AddInstallStatusEx(Encrypt("InstallerUserInfo"), (int)EBInterface);
        }

        /// <summary>
        /// The decrypted reply is checked only for a leading "0^". For example, "0^Invalid code"
        /// throws with the message "Invalid code", and any other reply counts as accepted.
        /// </summary>
        protected virtual void ValidateKey(InstallationInfo instInfo, string registrationCode)
        {
            var result = vService.ValidateKeyEx(Encrypt(instInfo.ToString()), (int)EBInterface);
            result = Decrypt(result);

            if (result.StartsWith("0^"))
                throw new Exception(result.Substring(2));
        }

        /// <summary>
        /// Requires an open session, because the install is identified by the session's history id.
        /// </summary>
        public virtual void UpdateInstallStatus(InstallStatus status)
        {
            if (!IsSessionOpened)
                throw new Exception("You must start the session first");

            vService.UpdateInstallStatus(Encrypt(InstallationInfo.InstallationHistorySys.ToString()), ((int)status).ToString());
        }

        public virtual void UpdateInstallStatusUsingMAC(InstallStatus status)
        {
            // Repair and Uninstalled may be reported without a session, because this call
            // identifies the machine by DeviceID instead.
            if (!IsSessionOpened && status != InstallStatus.Repair && status != InstallStatus.Uninstalled)
                throw new Exception("You must start the session first");

            vService.UpdateInstallMACStatusEx(Encrypt(DeviceID), ((int)status).ToString(), (int)EBInterface);
        }

        public virtual int? GetTrialDaysLeft()
        {
            // Returns null when the reply is empty or decrypts to empty. Otherwise the text must
            // parse as an integer, or Convert throws.
            var strTrialDaysLeft = vService.GetTrialDaysLeft(Encrypt(DeviceID), (int)EBInterface);

            if (string.IsNullOrEmpty(strTrialDaysLeft))
                return null;

            strTrialDaysLeft = Decrypt(strTrialDaysLeft);

            if (string.IsNullOrEmpty(strTrialDaysLeft))
                return null;

            return Convert.ToInt32(strTrialDaysLeft);
        }

        protected virtual long InsertUpdateTrialStatus(InstallationInfo instInfo, InstallStatus iStatus)
        {
            // Both the record and the status are encrypted. The reply must decrypt to a non-empty
            // number, which becomes the history id, and any other reply ends in the exception
            // below.
            var strInstInfo = vService.InsertUpdateTrialStatus(Encrypt(instInfo.ToString()), (int)EBInterface, Encrypt(((int)iStatus).ToString()));
            if (!string.IsNullOrEmpty(strInstInfo))
            {
                strInstInfo = Decrypt(strInstInfo);
                if (!string.IsNullOrEmpty(strInstInfo))
                    return Convert.ToInt64(strInstInfo);
            }

            throw new Exception("Failed to insert/update trial status.");
        }

        /// <summary>
        /// Builds a record like StartSession does but skips validation and leaves the session state
        /// untouched. The returned record is not stored in InstallationInfo.
        /// </summary>
        public virtual InstallationInfo InsertUpdateTrialSession(Version ebAappVersion, string registrationCode)
        {
            var instInfo = new InstallationInfo();
            FillMyInfo(instInfo, ebAappVersion);
            instInfo.RegistrationCode = registrationCode;

            instInfo.InstallationHistorySys = InsertUpdateTrialStatus(instInfo, InstallStatus.InstalledSuccessfully);
            return instInfo;
        }

        /// <summary>
        /// Clearing the history id means the next StartSession asks the service for a new one.
        /// </summary>
        public virtual void CloseSession()
        {
            if (InstallationInfo == null)
                return;

            lastInstallationHistorySys = null;
            InstallationInfo = null;
        }

        /// <summary>
        /// Tests write access by writing a value named with a trailing underscore and then blanking
        /// it. Only UnauthorizedAccessException becomes false, and any other error propagates.
        /// </summary>
        public virtual bool CanWriteToRegistry()
        {
            try
            {
                Registry.SetValue(InstallationInfoKeyName, InstallationInfoKeyValue + "_", DateTime.Now.ToString());
                Registry.SetValue(InstallationInfoKeyName, InstallationInfoKeyValue + "_", string.Empty);

                return true;
            }
            catch (UnauthorizedAccessException uaeEx)
            {
                Trace.WriteLine(AdvMessageBox.PrintExceptionRec(uaeEx));
                return false;
            }
        }

        /// <summary>
        /// Stores the record as an InstallationInfoEx tagged with this session's interface, then
        /// encrypts it. With no open session the value is set to empty, which
        /// GetRegistryInstallationInfo reads as absent.
        /// </summary>
        public virtual void SaveInstallationInfoToRegistry()
        {
            Registry.SetValue(InstallationInfoKeyName, InstallationInfoKeyValue,
                InstallationInfo == null ? string.Empty : Encrypt(new InstallationInfoEx(InstallationInfo) { EBInterface = EBInterface }.ToString()));
        }

        public virtual void DeleteInstallationInfoFromRegistry()
        {
            // Blanks the value instead of deleting it, and an empty value reads back as null.
            Registry.SetValue(InstallationInfoKeyName, InstallationInfoKeyValue, string.Empty);
        }

        /// <summary>
        /// Returns null when the value is absent or empty, or when the stored record belongs to
        /// another interface. Decryption and parsing errors propagate.
        /// </summary>
        public virtual InstallationInfo GetRegistryInstallationInfo()
        {
            object val = Registry.GetValue(InstallationInfoKeyName, InstallationInfoKeyValue, null);
            if (val == null || string.IsNullOrEmpty(Convert.ToString(val)))
                return null;

            var instInfoEx = new InstallationInfoEx(Decrypt(Convert.ToString(val)));
            if (instInfoEx.EBInterface == EBInterface)
                return instInfoEx;
            return null;
        }

        /// <summary>
        /// The text is encoded as ASCII, so non-ASCII characters become '?' before encryption. The
        /// 192-bit key is derived with MD5 through CryptDeriveKey, exactly as in Decrypt.
        /// </summary>
        protected static string Encrypt(string data)
        {
            string Value = "";
            var input = System.Text.Encoding.ASCII.GetBytes(data);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(ENC_Key, null);
            var Key = pdb.CryptDeriveKey("TripleDES", "MD5", 192, ENC_IV);

            //TripleDES CryptoService
            var TCryptoService = new TripleDESCryptoServiceProvider();

            //set the secret key for the tripleDES algorithm
            //data is encrypted using the tripleDES algorithm
            using (var ms = new MemoryStream())
            {
                // Disposing the CryptoStream flushes the final padded block into ms, so ToArray
                // has to come after this using block.
                using (var encStream = new CryptoStream(ms, TCryptoService.CreateEncryptor(Key, ENC_IV), System.Security.Cryptography.CryptoStreamMode.Write))
                {
                    encStream.Write(input, 0, input.Length);
                }

                Value = CreateStrFromByteArray(ms.ToArray());
            }

            return Value;
        }

        /// <summary>
        /// Reverses Encrypt by converting hex to bytes, applying the same derived key and IV, and
        /// then decoding the bytes read as ASCII.
        /// </summary>
        protected virtual string Decrypt(string data)
        {
            var Input = ExtractBytes(data);
            string strValue = "";
            byte[] inputBuffer = null;
            int decryptedByteCount = 0;

            PasswordDeriveBytes pdb = new PasswordDeriveBytes(ENC_Key, null);
            var Key = pdb.CryptDeriveKey("TripleDES", "MD5", 192, ENC_IV);

            //TripleDES CryptoService
            var TCryptoService = new TripleDESCryptoServiceProvider();

            //set the secret key for the tripleDES algorithm
            //data is decrypted using the tripleDES algorithm
            using (var msDecrypt = new MemoryStream(Input))
            {
                using (var decStream = new CryptoStream(msDecrypt, TCryptoService.CreateDecryptor(Key, ENC_IV), System.Security.Cryptography.CryptoStreamMode.Read))
                {
                    // After padding is removed the plaintext is never longer than the ciphertext,
                    // so a buffer of the ciphertext's length is enough. decryptedByteCount limits
                    // the string to the bytes actually returned.
                    inputBuffer = new byte[Input.Length];
                    decryptedByteCount = decStream.Read(inputBuffer, 0, inputBuffer.Length);
                    strValue = System.Text.Encoding.ASCII.GetString(inputBuffer, 0, decryptedByteCount);
                }
            }

            return strValue;
        }

        /// <summary>
        /// Each byte becomes two lowercase hex digits, high nibble first; for example, 0x3F gives
        /// "3f". Inserting at i*2 and i*2+1 is the same as appending.
        /// </summary>
        protected static string CreateStrFromByteArray(byte[] bytes)
        {
            char[] Hexchars = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };
            string Value = "";
            for (int i = 0; i < bytes.Length; i++)
            {
                Value = Value.Insert(i * 2, Hexchars[bytes[i] >> 4 & 0xf].ToString());
                Value = Value.Insert(i * 2 + 1, Hexchars[bytes[i] & 0xf].ToString());
            }

            return Value;
        }

        /// <summary>
        /// Expects an even-length string of lowercase hex digits, as CreateStrFromByteArray
        /// produces. Any other character makes IndexOf return -1, which Convert.ToByte rejects with
        /// OverflowException. An odd length indexes past the end. Example: "3f" gives 0x3F.
        /// </summary>
        protected static byte[] ExtractBytes(string data)
        {
            int i = 0;
            var B = new byte[data.Length / 2];
            var Hexchars = "0123456789abcdef";

            for (i = 0; i < data.Length; i += 2)
            {
                byte bValue1 = Convert.ToByte(Hexchars.IndexOf(data[i]));
                byte bValue2 = Convert.ToByte(Hexchars.IndexOf(data[i + 1]));
                B[i / 2] = Convert.ToByte((bValue1 << 4) + bValue2);
            }

            return B;
        }

        /// <summary>
        /// Closes any open session, then disposes the proxy. A repeated call finds vService null
        /// and skips that step.
        /// </summary>
        public void Dispose()
        {
            if (IsSessionOpened)
                CloseSession();

            if (vService != null)
            {
                vService.Dispose();
                vService = null;
            }
        }
    }
}
