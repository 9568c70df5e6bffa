using System;
using System.Collections.Generic;
using System.Net.Mime;

using Sagede.Shared.SData.Serialization;
using Sagede.Shared.SData.Url;
using Sagede.Shared.Web;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.Helper
{
    /// <summary>
    /// Chooses a serializer factory from the kind of SData address requested.
    /// </summary>
    public static class ContainerSerializerFactoryVelbeRo
    {

        /// <summary>
        /// Gets the serializer for a specific <paramref name="uri"/>.
        /// </summary>
        /// <param name="uri">The uri.</param>
        /// <param name="method">The HTTP method of the request.</param>
        /// <param name="contentTypes">A collection of <see cref="ContentType"/>.</param>
        /// <param name="isRequest">A value indicating whether the serializer should be applied for an incoming http request or an outgoing http response.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="uri"/> is <see langword="null"/>.</exception>
        /// <returns>A serializer.</returns>
        public static ISDataSerializer GetSerializer(SDataUri uri, HttpMethod method, IEnumerable<ContentType> contentTypes, bool isRequest)
        {
            if (uri == null)
                throw new ArgumentNullException("uri");

            SDataSerializerFactory factory = null;

            switch (uri.UrlType)
            {
                case SDataUrlType.Service:
                    // A plain service address reads the request as a single query container, but
                    // writes the response as a set.
                    factory = isRequest ? QueryContainerSerializerFactory.Current : QueryContainerSetSerializerFactory.Current;
                    break;
                case SDataUrlType.ServiceWithSet:
                    factory = ResourceContainerSetSerializerFactory.Current;
                    break;
                case SDataUrlType.ServiceWithResource:
                    factory = ResourceContainerSerializerFactory.Current;
                    break;
                case SDataUrlType.CatalogRoot:
                    factory = ServiceContainerSerializerFactory.Current;
                    break;
                case SDataUrlType.Catalog:
                    factory = ResourceContainerSerializerFactory.Current;
                    break;
            }

            // Address types not handled above return null rather than throwing, so callers must
            // check the result.
            return factory != null ? factory.GetSerializer(contentTypes) : null;
        }
    }
}
