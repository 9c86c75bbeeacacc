using System;
using Calmeno.Api;

namespace Calmeno.Player.Api.Implementation
{
    /// <summary>
    /// Resolves the paths a project file names (its videos, other projects) against the
    /// project file's own address.
    /// </summary>
    public class UriResolver : IUriResolver
    {
        private Uri _baseUri;

        public void SetBaseUri(Uri baseUri)
        {
            _baseUri = baseUri;
        }

        public Uri ResolveUri(string path)
        {
            return new Uri(_baseUri, path);
        }

        public Uri GetFormattedUri(Uri path)
        {
            return _baseUri.MakeRelativeUri(path);
        }
    }
}
