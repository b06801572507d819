namespace DAEIOBoard
{
    public static class Globals
    {
        public const string ProductName = "EIOBoard Kiosk";

        /// <summary>Windows 2000 is Windows NT 5.0.</summary>
        public const string OSWin2000 = "5.0";

        public const string DateTimeEBFormat = "yyyy-MM-dd HH:mm:ss";
    }
}
