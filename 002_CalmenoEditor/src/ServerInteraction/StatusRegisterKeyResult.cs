/*
 * Lists the outcomes of registering a key, covering unknown, reserved or exhausted keys.
 */
namespace Calmeno.Editor.ServerInteraction
{
    public enum StatusRegisterKeyResult
    {
        RegisterSuccess,
        UnknownUser,
        UnknownKey,
        ReservedKey,
        ExhaustedKey,
        Error,
        TimeoutExpired
    }
}
