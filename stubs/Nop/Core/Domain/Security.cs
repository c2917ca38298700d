// Stand-in for the shop host's access control entities.
namespace Nop.Core.Domain.Security;

/// <summary>
/// An entity that can be limited to customer roles.
/// </summary>
public partial interface IAclSupported
{
    bool SubjectToAcl { get; set; }
}

public partial class AclRecord : BaseEntity
{
    public int EntityId { get; set; }
    public string EntityName { get; set; }
    public int CustomerRoleId { get; set; }
}

public partial class CaptchaSettings : Nop.Core.Configuration.ISettings
{
    public bool Enabled { get; set; }
}
