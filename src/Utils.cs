/*
 * Holds the version string that the tests compare with getVersion's answer.
 */
namespace Calneria.Local
{
    public class Utils
    {
        public static string version = "1.0.0";
    }
}
