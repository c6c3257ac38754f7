using System.Resources;
using System.Windows;

namespace IxviVelStudio2.Resources;

/// <summary>
/// Represents a dependency property that is attached to a dependency object and allows XAML bindings to use translated texts.
/// </summary>
public class Translation : DependencyObject
{
    /// <summary>
    /// Use the <see cref="ResourceManager"/> backing Dependency Property to XAML bind translated Strings within a context
    /// </summary>
    public static readonly DependencyProperty ResourceManagerProperty = DependencyProperty.RegisterAttached(
        "ResourceManager",
        typeof(ResourceManager),
        typeof(Translation)
    );

    /// <summary>
    /// Gets a resource manager that is attached to the specified <paramref name="dependencyObject" />.
    /// </summary>
    /// <param name="dependencyObject">The dependency object the resource manager is attached to</param>
    /// <returns>The attached resource manager</returns>
    public static ResourceManager? GetResourceManager(DependencyObject dependencyObject)
    {
        // Returns null when no resource manager has been attached to the object or inherited by
        // it.
        return (ResourceManager?)dependencyObject.GetValue(ResourceManagerProperty);
    }

    /// <summary>
    /// Attaches (or replaces) the specified resource manager <paramref name="value" /> with a specified <paramref name="dependencyObject" />.
    /// </summary>
    /// <param name="dependencyObject">The dependency object</param>
    /// <param name="value">The resource manager</param>
    public static void SetResourceManager(DependencyObject dependencyObject, ResourceManager? value)
    {
        // Passing null clears the attached manager; the value is not validated.
        dependencyObject.SetValue(ResourceManagerProperty, value);
    }
}
