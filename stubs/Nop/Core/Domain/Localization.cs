// Stand-in for the shop host's localization entities.
namespace Nop.Core.Domain.Localization;

/// <summary>
/// An entity whose properties can have texts per language.
/// </summary>
public partial interface ILocalizedEntity
{
}

public partial class Language : BaseEntity
{
    public string Name { get; set; }
    public string LanguageCulture { get; set; }
    public string UniqueSeoCode { get; set; }
    public bool Published { get; set; }
    public int DisplayOrder { get; set; }
}

public partial class LocaleStringResource : BaseEntity
{
    public int LanguageId { get; set; }
    public string ResourceName { get; set; }
    public string ResourceValue { get; set; }
}

/// <summary>
/// A property text of an entity in one language.
/// </summary>
public partial class LocalizedProperty : BaseEntity
{
    public int EntityId { get; set; }
    public int LanguageId { get; set; }
    public string LocaleKeyGroup { get; set; }
    public string LocaleKey { get; set; }
    public string LocaleValue { get; set; }
}

public partial class LocalizationSettings : Nop.Core.Configuration.ISettings
{
}
