using System.ComponentModel.DataAnnotations;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Api.DTOs
{
    /// <summary>
    /// The ImageID is left out of the synchronized fields and is kept up separately.
    /// </summary>
    public class CategoryDTO
    {
        [Required]
        public string ExternalERPID { get; set; }
        /// <summary>
        /// Holds the external ID of the parent category, or null for a top-level category.
        /// </summary>
        public string? ParentCategoryID { get; set; }
        [Required]
        public string Name { get; set; }

        [Required]
        public string CategoryCode { get; set; }
        /* Maintained individually*/
        public string? ImageID { get; set; }
        /// <summary>
        /// External ID of the store the category is shown in.
        /// </summary>
        public string? StoreExternalID { get; set; }

        public CategoryDTO() { }
    }
}
