/*
 * Contract for any type that exposes a readable and writable EntityName string.
 */
using System.Windows;
namespace Calmeno.Editor.ViewModel
{
    public interface INamedEntity
    {
        string EntityName { get; set; }
    }
}
