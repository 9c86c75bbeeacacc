/*
 * Contract for a form input: its name and its optional value.
 */
namespace Calmeno.Browser
{
    public interface IInput
    {
        string Name { get; }
        bool HasValue { get; }
        string Value { get; }
    }
}
