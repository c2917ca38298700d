// Stand-in for the shop host's store information settings.
namespace Nop.Core.Domain;

public partial class StoreInformationSettings : Nop.Core.Configuration.ISettings
{
}
