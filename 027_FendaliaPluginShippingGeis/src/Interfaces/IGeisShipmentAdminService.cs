using Fendalia.Plugin.Shipping.Geis.Models;
using Microsoft.AspNetCore.Http;
using Nop.Core.Domain.Common;


namespace Fendalia.Plugin.Shipping.Geis.Interfaces
{
    /// <summary>
    /// Admin-side operations for one order's carrier shipment, from form data through to the
    /// printed label.
    /// </summary>
    public interface IGeisShipmentAdminService
    {
        /// <summary>
        /// Μέθοδος για προετοιμασία μοντέλου διαμόρφωσης αποστολής με βάση το orderId.
        /// </summary>
        /// <param name="orderId">Το ID της παραγγελίας.</param>
        /// <returns>Το μοντέλο διαμόρφωσης αποστολής.</returns>
        Task<GeisShipmentModel> PrepareAdminShipmentConfigurationAsync(int orderId);
        
              
        /// <summary>
        /// Μέθοδος για αποθήκευση δεδομένων αποστολής Geis.
        /// </summary>
        /// <param name="orderId">Το ID της παραγγελίας.</param>
        /// <param name="form">Η φόρμα με τα δεδομένα.</param>
        /// <returns>Η διαδικασία αποθήκευσης.</returns>
        Task SaveGeisShipmentDataAsync(int orderId, IFormCollection form);

        /// <summary>
        /// Μέθοδος για δημιουργία PDF ετικέτας.
        /// </summary>
        /// <param name="shipmentId">Το ID της αποστολής.</param>
        /// <returns>Το αποτέλεσμα της εκτύπωσης ετικέτας.</returns>
        Task<PrintLabelResult> GenerateLabelPdfAsync(int shipmentId);

        /// <summary>
        /// Μέθοδος για απόκτηση προεπιλεγμένης διεύθυνσης αποστολέα.
        /// </summary>
        /// <returns>Η προεπιλεγμένη διεύθυνση αποστολέα.</returns>
        Task<Address> GetNopDefaultSenderAddressAsync();



    }
}
