namespace Fendalia.Nop.MenuTemplate.Templates;

/// <summary>
/// A child entry under a plugin's admin menu item
/// </summary>
public class ChildMenuItemDefinition
{
    public string SystemName { get; set; }

    public string Title { get; set; }

    public string Controller { get; set; }

    public string Action { get; set; }
}
