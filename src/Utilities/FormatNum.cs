using System.Globalization;

namespace Utilities
{
    public static class FormatNum
    {
        private static readonly NumberFormatInfo Spaces = new NumberFormatInfo {NumberGroupSeparator = " "};

        /// <summary>The thousands are grouped by spaces: 10000 gives "10 000".</summary>
        public static string Format(uint number)
        {
            return number.ToString("N0", Spaces);
        }
    }
}
