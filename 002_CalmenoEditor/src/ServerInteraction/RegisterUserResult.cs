/*
 * Lists the outcomes of a user registration, including a duplicate name or mail.
 */
namespace Calmeno.Editor.ServerInteraction
{
    public enum RegisterUserResult
    {
        RegisterSuccess,
        ExistentName,
        ExistentMail,
        Error,
        SignatureError,
        TimeoutExpired
    }
}
