/*
 * Reserved Start values that turn a MarkupBlock into an instruction.
 */
namespace Calmeno.Markup
{
	public static class Modifier
	{
		public const ushort MOD_PASS = 0xFFFD;
		public const ushort MOD_CONTINUAL = 0xFFFE;
		public const ushort MOD_REPEAT = 0xFFFF;
	}
}
