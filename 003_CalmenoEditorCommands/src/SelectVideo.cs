/*
 * Declares SelectVideo, a CommandBase subclass with no members of its own.
 */
using Calmeno.Editor.Commands.Resources;
using Calmeno.Editor.ViewModel;

namespace Calmeno.Editor.Commands
{
    public class SelectVideo : CommandBase
    {
    }
}
