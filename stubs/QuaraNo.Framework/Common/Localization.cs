// Replacement of part of the maker's framework (QuaraNo.Common.Localization): display names read from resources.
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Reflection;
using System.Resources;
using Microsoft.Extensions.Localization;

namespace QuaraNo.Common.Localization;

/// <summary>A display name that is resource string Name of ResourceType, found as ASP.NET Core localization finds it with ResourcesPath "Resources".</summary>
public class CommonDisplayNameAttribute : DisplayNameAttribute
{
    private static readonly ConcurrentDictionary<Type, ResourceManager> Managers = new();

    public string Name { get; set; }

    public Type ResourceType { get; set; }

    public override string DisplayName
    {
        get
        {
            if (ResourceType == null || string.IsNullOrEmpty(Name))
            {
                return Name ?? base.DisplayName;
            }
            try
            {
                return Managers.GetOrAdd(ResourceType, CreateManager).GetString(Name) ?? Name;
            }
            catch (MissingManifestResourceException)
            {
                return Name;
            }
        }
    }

    private static ResourceManager CreateManager(Type type)
    {
        Assembly assembly = type.Assembly;
        string root = assembly.GetCustomAttribute<RootNamespaceAttribute>()?.RootNamespace ?? assembly.GetName().Name;
        string name = type.FullName.StartsWith(root + ".", StringComparison.Ordinal) ? type.FullName[(root.Length + 1)..] : type.FullName;
        return new ResourceManager(root + ".Resources." + name, assembly);
    }
}
