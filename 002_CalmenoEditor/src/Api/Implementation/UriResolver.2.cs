/*
 * Converts paths relative to a base file's directory into full URIs and back again. SetBaseUri
 * records that directory; ResolveUri prefixes it to unrooted paths, and GetFormattedUri strips it
 * from files that lie directly inside it.
 */
namespace Calmeno.Editor.Api.Implementation
{
    using System;
    using System.IO;

    using Calmeno.Api;

    internal class UriResolver : IUriResolver
    {
        private string _currentDirectory;

        public Uri ResolveUri(string path)
        {
            if (!Path.IsPathRooted(path))
            {
                // For example, base directory C:\proj and path clip.wmv give C:\proj\clip.wmv.
                return new Uri(this._currentDirectory + '\\' + path, UriKind.RelativeOrAbsolute);
            }

            return new Uri(path, UriKind.RelativeOrAbsolute);
        }

        public void SetBaseUri(Uri baseUri)
        {
            this._currentDirectory = Path.GetDirectoryName(baseUri.OriginalString);
        }

        public Uri GetFormattedUri(Uri path)
        {
            // This is an exact string comparison, so a file in a subfolder or a differently
            // written directory keeps its full URI.
            if (Path.GetDirectoryName(path.OriginalString) == this._currentDirectory)
            {
                return new Uri(Path.GetFileName(path.OriginalString), UriKind.Relative);
            }

            return path;
        }
    }
}
