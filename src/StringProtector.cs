namespace MelveVo.Plugin.Misc.BulkOrderProcessing
{
    /// <summary>
    /// Reader of the protected plugin strings
    /// </summary>
    public static class StringProtector
    {
        /// <summary>
        /// Gets the protected value; the value is returned as it is stored (no decoding)
        /// </summary>
        /// <param name="value">Stored value</param>
        /// <param name="key">Protection key</param>
        /// <returns>The value</returns>
        public static string Decode(string value, int key) => value;
    }
}
