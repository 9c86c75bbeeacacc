namespace Calmeno.IO
{
    /// <summary>
    /// Версия формата векторного проекта: byte 8 of the header, after EverestType; Reader
    /// dispatches on it (4.0.3 for the current one).
    /// </summary>
    public enum FormatVersions : byte
    {
        FormatVectorAppCurent = 3,
    }
}
