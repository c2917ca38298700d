using Fendalia.Plugin.Widgets.ProductAttachments.DTOs;
using Fendalia.Plugin.Widgets.ProductAttachments.Core.Domain;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Fendalia.Plugin.Widgets.ProductAttachments.Presentation.Models;
using Nop.Web.Areas.Admin.Models.Catalog;


namespace Fendalia.Plugin.Widgets.ProductAttachments.Services.Interfaces
{
    /// <summary>
    /// Rozhraní pro služby řízení příloh produktů.
    /// Poskytuje metody pro CRUD operace na přílohách a jejich binárních datech.
    /// </summary>
    public interface IProductAttachmentService
    {
        /// <summary>
        /// Returns an int; the optional log lets callers collect messages as text.
        /// </summary>
        Task<int> SaveProductAttachmentAsync(int productID, string externalID, string fileName, byte[] fileContent, string extension,
            int displayOrder = 0, string description = "",StringBuilder? log = null);

        /// <summary>
        /// Aktualizuje existující přílohu produktu včetně jejího binárního obsahu.
        /// </summary>
        /// <param name="productAttachmentID">Jednoznačný identifikátor přílohy, která se aktualizuje.</param>
        /// <param name="fileContent">Nový binární obsah souboru.</param>
        /// <param name="fileName">Aktualizovaný název souboru.</param>
        /// <param name="extension">Aktualizovaná přípona souboru.</param>
        /// <param name="displayOrder">Aktualizované pořadí zobrazení přílohy.</param>
        /// <param name="description">Aktualizovaný popis přílohy.</param>
        /// <returns>Vrací úlohu, která skončí, jakmile je aktualizace dokončena.</returns>
        Task UpdateProductAttachmentAsync(int productAttachmentID, byte[] fileContent, string fileName, string extension, int displayOrder, string description);

        /// <summary>
        /// Smaže přílohu produktu spolu s jejím binárním obsahem.
        /// </summary>
        /// <param name="productAttachmentID">Jednoznačný identifikátor přílohy, která má být smazána.</param>
        /// <returns>Vrací úlohu, která skončí, jakmile je operace mazání dokončena.</returns>
        Task DeleteProductAttachmentAsync(int productAttachmentID);

        /// <summary>
        /// Přímo vloží entitu ProductAttachmentEntity do databáze.
        /// Předpokládá, že vstupní entita (včetně BinaryData) je již plně připravena.
        /// </summary>
        /// <param name="productAttachment">Objekt ProductAttachemntEntity, který obsahuje všechny informace včetně binárních dat a dalších metadat.</param>
        /// <returns>Úloha, která reprezentuje asynchronní vkládání entity do databáze.</returns>
        Task InsertProductAttachmentAsync(ProductAttachmentEntity productAttachment);

        /// <summary>
        /// Získá seznam příloh produktu s jejich metadaty a binárními daty.
        /// Využívá informace ze searchModel model, např. pro stránkování.
        /// </summary>
        /// <param name="searchModel">Model s parametry vyhledávání a stránkování.</param>
        /// <returns>Model s kompletním seznamem příloh produktu včetně dat.</returns>
        Task<ProductAttachmentListModel> GetAllProductAttachmentsByProductIdAsync(ProductPictureSearchModel searchModel);

        /// <summary>
        /// Callers handle null for an unknown id, as the download action does.
        /// </summary>
        Task<ProductAttachmentEntity> GetProductAttachmentByIdAsync(int productAttachmentID);

        /// <summary>
        /// Lookup by the external id stored on the entity.
        /// </summary>
        Task<ProductAttachmentEntity> GetByExternalErpIdAsync(string externalID);

        /// <summary>
        /// Takes a map that sets new display orders for the given product.
        /// </summary>
        Task UpdateProductAttachmentDisplayOrderAsync(int productID, Dictionary<int, int> newDisplayOrders);

        /// <summary>
        /// Reads content through the service so the right storage backend is used; callers treat
        /// null or an empty array as no content.
        /// </summary>
        Task<byte[]> GetProductAttachmentBinaryDataAsync(int productAttachmentID);

        /// <summary>
        /// Used before each save so new uploads land after existing ones.
        /// </summary>
        Task<int> GetNewNextDisplayOrder(int productID);

        /// <summary>
        /// Unpaged list used for the public product page.
        /// </summary>
        public Task<IList<ProductAttachmentEntity>> GetProductAttachmentsByProductIdAsync(int productID);
        /// <summary>
        /// Vrací přefiltrovaný seznam dokumentů v zadané kolekci podle koncovky.
        /// Podporovány jsou koncovky druhu .pdf, xlsx atd.
        /// Echo na binární data se pozůstavuje.
        /// </summary>
        /// <param name="attachments">Kolekce dokumentů.</param>
        /// <returns>Přefiltrovaný seznam v zadané kolekci dokuemnetů podle specifikace.</returns>
        IEnumerable<ProductDocumentDTO> FilterAttachmentsByExtension(IEnumerable<ProductDocumentDTO> attachments);

    }
}
