using System;

namespace BelveNex.Constructs.v11.Licensing
{
    /// <summary>
    /// One licence key known to the server, as the server reports it.
    /// </summary>
    public class LicenseKeyInfo
    {
        public string LicenseKey { get; set; }
        public string HardwareID { get; set; }
        public LicenseKeyStatusFlag StatusFlag { get; set; }
        /// <summary>DateTime.MinValue means the key never expires.</summary>
        public DateTime ExpirationDate { get; set; }
        public bool PrimaryExecutionServer { get; set; }
        public bool PrimaryManagementServer { get; set; }
        public bool UsersEnabled { get; set; }
        public bool AuditTrackingEnabled { get; set; }
        public bool SecurityEnabled { get; set; }
        public bool StagingEnabled { get; set; }
        public bool VersionControlEnabled { get; set; }
        public bool ApiEnabled { get; set; }
        public bool ProcessAgentsEnabled { get; set; }
        public bool RecycleBinEnabled { get; set; }

        public string SerializeToXml()
        {
            return ConstructXml.ToXml(this);
        }
    }

    /// <summary>
    /// State of a licence key; only TrialValid, LicenseValid and OverriddenValid count as valid,
    /// and a key whose state is not set is Invalid.
    /// </summary>
    public enum LicenseKeyStatusFlag
    {
        Invalid,
        TrialValid,
        LicenseValid,
        OverriddenValid
    }

    public enum LicensedFeature
    {
        Users,
        AuditTracking,
        Security,
        Staging,
        VersionControl,
        API,
        Processes,
        RecycleBin
    }
}
