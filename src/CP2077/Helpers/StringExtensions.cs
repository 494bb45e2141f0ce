/*
 * Treats null, empty and whitespace-only strings alike by trimming and then testing for empty.
 */
namespace Garnorex.Reporter.CP2077.Helpers
{
    internal static class StringExtensions
    {
        public static bool IsNullOrWhiteSpace(this string value)
        {
            return value == null || string.IsNullOrEmpty(value.Trim());
        }
    }
}
