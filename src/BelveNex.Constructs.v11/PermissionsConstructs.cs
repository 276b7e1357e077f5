namespace BelveNex.Constructs.v11
{
    /// <summary>Permission entry of one item for one user or group.</summary>
    public class ItemPermissionsConstruct : ObjectConstruct
    {
        public string ConstructID { get; set; }
    }

    public class SystemPermissionsConstruct : ObjectConstruct
    {
    }

    public class ApiPermissionsConstruct : ObjectConstruct
    {
    }

    /// <summary>Time window during which an item must not run.</summary>
    public class ExclusionPeriod : ObjectConstruct
    {
    }

    public class CredentialConstruct : ObjectConstruct
    {
        public override ConstructType Type
        {
            get { return ConstructType.Credential; }
        }
    }

    public class VaultConnectionConstruct : ObjectConstruct
    {
        public override ConstructType Type
        {
            get { return ConstructType.VaultConnection; }
        }
    }
}
