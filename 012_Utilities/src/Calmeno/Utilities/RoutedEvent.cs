/*
 * Declares a generic event-handler delegate whose argument type each user chooses.
 */
namespace Calmeno.Utilities
{
    using System.Windows;

    /// <summary>
    /// T has no constraint, so value types and non-EventArgs types are allowed.
    /// </summary>
    public delegate void RoutedEventHandler<T>(object sender, T eventArgs);
}
