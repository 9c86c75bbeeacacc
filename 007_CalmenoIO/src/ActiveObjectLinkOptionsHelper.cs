/*
 * Extension methods that treat ActiveObjectLinkOptions as a 16-bit flag set. They return new
 * values and leave the argument unchanged.
 */
namespace Calmeno.IO
{
    public static class ActiveObjectLinkOptionsHelper
    {
        public static bool HasFlag(this ActiveObjectLinkOptions options, ActiveObjectLinkOptions flag)
        {
            // True only when every bit of flag is set; a zero flag always gives true.
            return (ushort)((ushort)options & (ushort)flag) == (ushort)flag;
        }

        public static ActiveObjectLinkOptions SetFlag(this ActiveObjectLinkOptions options, ActiveObjectLinkOptions flag)
        {
            return (ActiveObjectLinkOptions)(ushort)((ushort)options | (ushort)flag);
        }

        public static ActiveObjectLinkOptions ClearFlag(this ActiveObjectLinkOptions options, ActiveObjectLinkOptions flag)
        {
            // XOR with 0xffff inverts flag's 16 bits, so only flag's bits are cleared.
            return (ActiveObjectLinkOptions)(ushort)((ushort)options & ((ushort)flag ^ (ushort)0xffff));
        }
    }
}
