using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing
{
    /// <summary>
    /// Converts AVS match code lists to the comma separated setting value
    /// </summary>
    public static class MatchCodeSettingConverter
    {
        /// <summary>
        /// Gets the setting value of a code list: the codes joined by commas
        /// </summary>
        /// <param name="codes">AVS codes</param>
        /// <returns>Setting value</returns>
        public static string GetString(IEnumerable<string> codes)
        {
            return string.Join(",", codes);
        }
    }
}
