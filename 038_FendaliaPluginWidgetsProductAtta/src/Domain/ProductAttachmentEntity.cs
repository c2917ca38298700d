using System;
using Nop.Core;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Domain
{
    /// <summary>
    /// Table name comes from the name compatibility mapping, not the class name.
    /// </summary>
    public class ProductAttachmentEntity : BaseEntity
    {
        /// <summary>
        /// Identifikátor produktu, k němuž je příloha přiřazena.
        /// </summary>
        public int ProductID { get; set; }

        /// <summary>
        /// Externí identifikátor příložky pro synchronizaci, nepovinný
        /// </summary>
        public string? ExternalID { get; set; }

        /// <summary>
        /// Vlastní název souboru.
        /// </summary>
        public string FileName { get; set; }  

        /// <summary>
        /// Binární obsah souboru.
        /// </summary>
        public byte[] BinaryData { get; set; }

        /// <summary>
        /// Pořadí zobrazení (display order) pro příslušný produkt.
        /// </summary>
        public int DisplayOrder { get; set; }

        /// <summary>
        /// Popis přílohy pro koncového uživatele.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Přípona souboru (například „.pdf”, „.jpg”, „.docx” atd.).
        /// </summary>
        public string Extension { get; set; }

        /// <summary>
        /// Datum a čas vytvoření záznamu.
        /// </summary>
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// Objektový klíč souboru v externím storage (FileStorage plugin MinIO).
        /// NULL pokud soubor je v lokálním storage, nastaven pokud soubor je v externím storage.
        /// </summary>
        public string? StorageObjectKey { get; set; }
    }
}
