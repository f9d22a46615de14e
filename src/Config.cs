namespace Calneria.Local
{
    /// <summary>
    /// Static settings shared across the process; the string fields stay null until assigned.
    /// </summary>
    public class Config
    {
        public static string devport;
        public static string host;
        public static string port;
        /// <summary>
        /// Starts false until some code sets it.
        /// </summary>
        public static bool isPrint = false;
        public static string printerName;
    }
}
