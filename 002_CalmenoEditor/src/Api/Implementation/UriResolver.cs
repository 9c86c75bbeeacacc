/*
 * Converts between full paths and paths relative to one base file's directory. SetBaseUri records
 * that directory, ResolveUri prefixes it to unrooted paths, and GetFormattedUri strips it off
 * again. For example, with base C:\p\a.avs, "v.wmv" resolves to C:\p\v.wmv and formats back to
 * v.wmv.
 */
using System;
using System.IO;
using Calmeno.Api;

namespace Calmeno.Editor.Api.Implementation
{
    class UriResolver : IUriResolver
    {
        private string _currentDirectory;

        public Uri ResolveUri(string path)
        {
            if (!Path.IsPathRooted(path))
                return new Uri(_currentDirectory + '\\' + path, UriKind.RelativeOrAbsolute);
            return new Uri(path, UriKind.RelativeOrAbsolute);
        }

        public void SetBaseUri(Uri baseUri)
        {
            _currentDirectory = Path.GetDirectoryName(baseUri.OriginalString);
        }

        public Uri GetFormattedUri(Uri path)
        {
            // This is an exact, case-sensitive string comparison, so paths in any other directory
            // are returned unchanged.
            if (Path.GetDirectoryName(path.OriginalString) == _currentDirectory)
                return new Uri(Path.GetFileName(path.OriginalString), UriKind.Relative);
            return path;
        }
    }
}
