/*
 * Exposes fixed plugin metadata as static read-only values: a release number, several names and a
 * folder produced by StringProtector.Decode, and a platform release date.
 */
using System;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing
{
    public static class PluginLog
    {
        #region Metadata

        public const int ReleaseVersion = 103;
        /// <summary>
        /// Each of these getters calls Decode on every read, and this class stores none of the
        /// results.
        /// </summary>
        public static string SystemName { get { return StringProtector.Decode("", 61165); } }
        public static string SystemName2 { get { return StringProtector.Decode("", 62645); } }
        public static string SystemName2All { get { return StringProtector.Decode("", 60473); } }
        public static string SystemName3 { get { return StringProtector.Decode("", 63131); } }
        public static string Folder { get { return StringProtector.Decode("", 58203); } }
        /// <summary>
        /// A new DateTime with unspecified Kind and midnight time is built on each read.
        /// </summary>
        public static DateTime NopCommerceReleaseDate { get { return new DateTime(2025, 10, 20); } }

        #endregion
    }
}
