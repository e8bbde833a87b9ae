using System.Linq;
using System.Reflection;

namespace App
{
    public static class Utilities
    {
        public static string DigitsOnly(string text)
        {
            return new string(text.Where(c => c >= '0' && c <= '9').ToArray());
        }

        public static string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }

    public static class StatusHelper
    {
        /// <summary>
        /// The last status count message; ErrorReporter reads the company's document number from
        /// its digits.
        /// </summary>
        public static string CountMessage = "";
    }
}
