/*
 * Declares an internal, empty InvoiceItem class with only a parameterless constructor.
 */
namespace Fendalia.Plugin.Misc.Invoice.Domain
{
	internal class InvoiceItem
	{
		public InvoiceItem()
		{
		}
	}
}
