/*
 * Chooses an SData serializer for a request or response body from the parsed URL's type, the HTTP
 * method and a request/response flag, then asks the chosen factory for a serializer that fits the
 * given content types. A null URI throws; DataResource, ContentNode and any other unlisted URL
 * type leave no factory, so the result is null instead of an exception.
 */
using System.Collections.Generic;
using Sagede.Shared.SData.Serialization;
using Sagede.Shared.SData.Url;
using Sagede.Shared.Web;
using System;
using System.Net.Mime;

namespace VelbeRo.OL.SData.Shared.Extensions
{
    /// <summary>
    /// Class ContainerSerializerFactory.
    /// </summary>
    public static class ContainerSerializerFactory
    {
        /// <summary>
        /// Gets the serializer.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="method">Gets or sets the HTTP method</param>
        /// <param name="contentTypes">The content types.</param>
        /// <param name="isRequest">else it must be a Response</param>
        /// <returns>ISDataSerializer.</returns>
        /// <exception cref="System.ArgumentNullException">uri.</exception>
        public static ISDataSerializer GetSerializer(SDataUri uri, HttpMethod method, IEnumerable<ContentType> contentTypes, bool isRequest)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            SDataSerializerFactory factory = null;
            // Query bodies are read as a single query container on a request but written as a
            // container set on a response. Resource and Tunnel URLs both use the single-resource
            // factory.
            switch (uri.UrlType)
            {
                case SDataUrlType.Query:
                    factory = isRequest
                                  ? (SDataSerializerFactory)QueryContainerSerializerFactory.Current
                                  : QueryContainerSetSerializerFactory.Current;
                    break;
                case SDataUrlType.QuerySet:
                    // On a query-set URL only POST is read as a container set; any other method,
                    // for example PUT, gets the single-resource factory.
                    factory = (method == HttpMethod.Post) ? (SDataSerializerFactory)ResourceContainerSetSerializerFactory.Current : ResourceContainerSerializerFactory.Current;
                    break;
                case SDataUrlType.Resource:
                    factory = ResourceContainerSerializerFactory.Current;
                    break;
                case SDataUrlType.Service:
                    factory = ServiceContainerSerializerFactory.Current;
                    break;
                case SDataUrlType.Tunnel:
                    factory = ResourceContainerSerializerFactory.Current;
                    break;
                case SDataUrlType.Batch:
                    factory = (method == HttpMethod.Post) ? (SDataSerializerFactory)ResourceContainerSetSerializerFactory.Current : ResourceContainerSetSerializerFactory.Current;
                    break;
                case SDataUrlType.DataResource:
                    break;
                case SDataUrlType.ContentNode:
                    break;
                default:
                    break;
            }

            // With no factory the null-conditional call gives null, which is why
            // SDataRequestExtension also chains its ReadFromStream call with "?.".
            return factory?.GetSerializer(contentTypes);
        }
    }
}
