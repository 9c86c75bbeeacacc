/*
 * Lists the outcomes an add-project upload can report, including timeout and oversized video.
 */
namespace Calmeno.Editor.ServerInteraction
{
    public enum AddProjectResult
    {
        UploadSuccess,
        UploadError,
        UserNotRegistered,
        UserLoginError,
        UserNotActivatedLimitExcept,
        ErrorParameters,
        TimeoutExpired,
        LargeVideo
    }
}
