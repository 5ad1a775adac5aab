using System.Collections.Generic;
using System.Linq;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing
{
    /// <summary>
    /// Converts AVS match code lists to the comma separated setting value
    /// </summary>
    public static class MatchCodeSettingConverter
    {
        /// <summary>
        /// Gets the setting value of a code list: trimmed upper case codes, without blanks and repeats, joined by commas
        /// </summary>
        /// <param name="codes">AVS codes</param>
        /// <returns>Setting value</returns>
        public static string GetString(IEnumerable<string> codes)
        {
            return string.Join(",", (codes ?? Enumerable.Empty<string>())
                .Where(code => !string.IsNullOrWhiteSpace(code))
                .Select(code => code.Trim().ToUpperInvariant())
                .Distinct());
        }
    }
}
