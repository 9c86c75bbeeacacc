/*
 * Says whether a video is already present, absent, or the request failed.
 */
namespace Calmeno.Editor.ServerInteraction
{
    public enum VideoStatus
    {
        Already,
        Absent,
        RequestError
    }
}
