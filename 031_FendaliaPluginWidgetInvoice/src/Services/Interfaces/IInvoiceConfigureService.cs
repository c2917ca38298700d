/*
 * Contract behind InvoiceController's settings page: build the model to show, then save a
 * submitted one.
 */
using Fendalia.Plugin.Widget.Invoice.Presentation.Models;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widget.Invoice.Services.Interfaces
{
    public interface IInvoiceConfigureService
    {
        Task<ConfigurationModel> PrepareConfigurationModelAsync();

        Task SaveConfigurationAsync(ConfigurationModel model);
    }
}
