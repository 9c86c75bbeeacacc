/*
 * Builds an absolute WPF pack URI for a resource compiled into the named assembly. The format
 * string places assemblyName before assetPath, which is the reverse of the parameter order.
 */
using System;
using Calmeno.Api;

namespace Calmeno.Editor.Api.Implementation
{
    public class ResourceUri : IResourceUri
    {
        public Uri GetUri(string assetPath, string assemblyName)
        {
            return new Uri(String.Format("pack://application:,,,/{1};component/{0}", assetPath, assemblyName), UriKind.Absolute);
        }
    }
}
