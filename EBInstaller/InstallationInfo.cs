/*
 * Installation record that is written as one line of pipe-separated fields and parsed back from
 * it. ToString writes eleven fields in a fixed order, and the string constructor passes the text
 * to Init, which reads the fields by position. InstallationInfoEx appends a twelfth field holding
 * the interface and reuses the base parsing through the virtual Init. Copying between the two
 * classes goes through this text form.
 */
using System;
using System.Text;

namespace EBInstaller
{
    public class InstallationInfo
    {
        /// <summary>
        /// Values must not contain this character. Init splits on it without escaping, so a stray
        /// one shifts every later field.
        /// </summary>
        protected const char Separator = '|';

        public string RegistrationCode;
        public string OrganizationName;
        public int OrganizationSys;
        public bool IsUpgrade;
        public Version EBVersion;
        public string ComputerName;
        public string DeviceID;
        public string WindowsKey;
        public string OSVersion;
        public string UserName;
        public long InstallationHistorySys;

        public InstallationInfo()
        {
        }

        public InstallationInfo(string installationInfoStr)
        {
            Init(installationInfoStr);
        }

        /// <summary>
        /// Fields are read by position and each is optional, so a shorter string leaves the later
        /// fields at their defaults. Numeric fields go through Convert, so empty or non-numeric
        /// text there throws FormatException.
        /// </summary>
        protected virtual void Init(string installationInfoStr)
        {
            if (string.IsNullOrEmpty(installationInfoStr))
                return;

            var strArr = installationInfoStr.Split(Separator);
            if (strArr == null || strArr.Length == 0)
                return;

            if (strArr.Length > 0)
                RegistrationCode = strArr[0];
            if (strArr.Length > 1)
                OrganizationSys = Convert.ToInt32(strArr[1]);
            if (strArr.Length > 2)
                OrganizationName = strArr[2];
            // An upgrade is stored as 11, and any other number means false. For example, "1" gives
            // false.
            if (strArr.Length > 3)
                IsUpgrade = Convert.ToInt32(strArr[3]) == 11;
            // Empty version text is skipped, so EBVersion stays null instead of the Version
            // constructor throwing.
            if (strArr.Length > 4 && !string.IsNullOrEmpty(strArr[4]))
                EBVersion = new Version(strArr[4]);
            if (strArr.Length > 5)
                ComputerName = strArr[5];
            if (strArr.Length > 6)
                DeviceID = strArr[6];
            if (strArr.Length > 7)
                WindowsKey = strArr[7];
            if (strArr.Length > 8)
                OSVersion = strArr[8];
            if (strArr.Length > 9)
                UserName = strArr[9];
            if (strArr.Length > 10)
                InstallationHistorySys = Convert.ToInt64(strArr[10]);
        }

        public override string ToString()
        {
            var str = new StringBuilder();

            str.Append(RegistrationCode);
            str.Append(Separator);
            str.Append(OrganizationSys.ToString());
            str.Append(Separator);
            str.Append(OrganizationName);
            str.Append(Separator);
            str.Append(IsUpgrade ? "11" : "1");
            str.Append(Separator);
            // A missing version is written as an empty field, which Init reads back as null.
            str.Append(EBVersion);
            str.Append(Separator);
            str.Append(ComputerName);
            str.Append(Separator);
            str.Append(DeviceID);
            str.Append(Separator);
            str.Append(WindowsKey);
            str.Append(Separator);
            str.Append(OSVersion);
            str.Append(Separator);
            str.Append(UserName);
            str.Append(Separator);
            str.Append(InstallationHistorySys.ToString());

            return str.ToString();
        }
    }

    /// <summary>
    /// Adds the interface as field index 11, written as its integer value.
    /// </summary>
    public class InstallationInfoEx : InstallationInfo
    {
        /// <summary>
        /// Keeps Database when the text has no twelfth field or that field is empty.
        /// </summary>
        public EBInterfaces EBInterface = EBInterfaces.Database;

        public InstallationInfoEx()
        {
        }

        public InstallationInfoEx(string installationInfoExStr)
        {
            Init(installationInfoExStr);
        }

        /// <summary>
        /// Copies a record by writing it with its virtual ToString and parsing the text. If the
        /// source is already an InstallationInfoEx, its interface field is copied too. A null
        /// source yields a record of defaults.
        /// </summary>
        public InstallationInfoEx(InstallationInfo installationInfo)
        {
            Init(installationInfo == null ? string.Empty : installationInfo.ToString());
        }

        /// <summary>
        /// Assigned after Init, so this interface overrides any interface carried in the text.
        /// </summary>
        public InstallationInfoEx(InstallationInfo installationInfo, EBInterfaces ebInterface)
        {
            Init(installationInfo == null ? string.Empty : installationInfo.ToString());
            this.EBInterface = ebInterface;
        }

        /// <summary>
        /// The base Init parses fields 0 to 10 first, then the string is split again here to read
        /// field 11.
        /// </summary>
        protected override void Init(string installationInfoExStr)
        {
            base.Init(installationInfoExStr);

            if (string.IsNullOrEmpty(installationInfoExStr))
                return;

            var strArr = installationInfoExStr.Split(Separator);
            if (strArr == null || strArr.Length == 0)
                return;

            if (strArr.Length > 11 && !string.IsNullOrEmpty(strArr[11]))
                EBInterface = (EBInterfaces)Convert.ToInt32(strArr[11]);
        }

        public override string ToString()
        {
            // Example: a base string ending in "|42" with interface value 2 ends in "|42|2".
            return base.ToString() + string.Format("{0}{1}", Separator, (int)EBInterface);
        }
    }
}
