/*
 * Persisted entity holding one customer ID, keyed by BaseEntity's Id.
 */
using Nop.Core;
namespace Fendalia.Plugin.Widgets.CustomerOZ.Core.Domain
{
    public class SalesRepresentative : BaseEntity
    {
        public int CustomerId { get; set; }
    }
}
