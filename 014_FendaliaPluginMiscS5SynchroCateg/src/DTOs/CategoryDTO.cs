/*
 * Carries one ERP category record: its GUID, optional parent GUID, name, code and image GUID, with
 * three fields marked required.
 */
using System.ComponentModel.DataAnnotations;

namespace Fendalia.Plugin.Misc.S5SynchroCategories.DTOs;

public class CategoryDTO
{
    [Required]
    public Guid ExternalERPID { get; set; }
    public Guid? ParentCategoryID { get; set; }
    [Required]
    public string Name { get; set; }
    [Required]
    public string CategoryCode { get; set; }
    public Guid ImageID { get; set; }
}
