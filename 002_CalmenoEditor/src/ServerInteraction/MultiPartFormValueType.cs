/*
 * Marks whether a multipart form value is plain data or a file.
 */
using System.IO;

namespace Calmeno.Editor.ServerInteraction
{
    public enum MultiPartFormValueType
    {
        Data,
        File
    }
}
