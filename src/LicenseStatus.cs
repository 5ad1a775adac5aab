/*
 * License states of the plugin; the admin order card becomes read-only only for Expired and
 * TrialExpired.
 */
namespace MelveVo.Plugin.Misc.BulkOrderProcessing
{
    public enum LicenseStatus
    {
        Unregistered = 0,
        Registered,
        Expired = 3,
        BadProof = 4,
        BadSerialNumber = 5,
        Development = 6,
        ContactToSupport = 7,
        TrialExpired = 8
    }
}
