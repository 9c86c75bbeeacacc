/*
 * Command type with an empty constructor and no other members.
 */
namespace Calmeno.Editor.Commands
{
	public class VideoPrevFrame : CommandBase
	{
		public VideoPrevFrame()
		{
		}
	}
}
