/*
 * Builds absolute WPF pack URIs that point at a resource inside a named assembly.
 */
using System;
using Calmeno.Api;

namespace Calmeno.Editor.Api.Implementation
{
    public class ResourceUri : IResourceUri
    {
        public Uri GetUri(string assetPath, string assemblyName)
        {
            var uri = new Uri(string.Format("pack://application:,,,/{1};component/{0}", assetPath, assemblyName), UriKind.Absolute);
            return uri;
        }
    }
}
