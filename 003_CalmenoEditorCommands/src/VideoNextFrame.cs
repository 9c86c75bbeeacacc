/*
 * A command with no members of its own; all its behaviour comes from CommandBase.
 */
using Calmeno.Editor.ViewModel;
using Calmeno.Editor.Commands;

namespace Calmeno.Editor.Commands
{

   public class VideoNextFrame : CommandBase
   {
   }
}
