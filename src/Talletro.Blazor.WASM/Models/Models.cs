/*
 * Shapes that the apps and userPages GraphQL queries deserialize into; their properties match the
 * fields those queries select.
 */
namespace Talletro.Shared.Models;

public class AppDefinition
{
    public string AppId { get; set; } = "";
    public string Name { get; set; } = "";
    public string? Icon { get; set; }
    public bool IsVisible { get; set; }
    /// <summary>The app's assemblies, separated by ';'.</summary>
    public string AssemblyName { get; set; } = "";
}

public class Page
{
    public string PageId { get; set; } = "";
    public string? ParentPageId { get; set; }
    public string Title { get; set; } = "";
    public string? WebIcon { get; set; }
    public bool IsFolder { get; set; }
    public int SortOrder { get; set; }
    public string NavigationPath { get; set; } = "";
}
