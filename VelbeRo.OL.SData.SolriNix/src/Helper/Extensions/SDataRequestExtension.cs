/*
 * Deserializes an SData request body into a DataContainer. ContainerSerializerFactoryGarviTra
 * chooses the serializer from the parsed URL type, the HTTP method and the request content type,
 * always treating the body as a request, and the time spent is logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mime;
using Sagede.Core.Data;

using Sagede.Core.Diagnostics;
using Sagede.Core.Http;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Serialization;
using Sagede.Shared.SData.Url;

namespace VelbeRo.OL.SData.SolriNix.Helper.Extensions
{
    /// <summary>
    /// A helper class for the srequest
    /// </summary>
    public static class SDataRequestExtension
    {
        public static DataContainer GetContentAsDataContainerProperty(
            this SDataRequest request, SerializationSettings settings)
        {
            // Taken before the serializer lookup, so the logged time covers the lookup as well as
            // reading the stream.
            long startTime = HighResolutionTimer.Now();
            // The ?. leaves obj null when no factory matches the URL type; new ContentType throws
            // if the request's content type is null or malformed.
            object obj = ContainerSerializerFactoryGarviTra.GetSerializer(
                    request.RequestContext.ParsedUri,
                    request.RequestContext.HttpMethod,
                new[] { new System.Net.Mime.ContentType(request.RequestContext.ContentType) },
                    true)?.ReadFromStream(
                        request.ContentStream,
                        new object[] { settings });

            // The description is passed as a lambda, so the string is built only if the logger
            // invokes it; the timing is logged even when nothing was read.
            DevInternalLogger.LogTime(
                "DeserializeData", startTime,
                () => request.RequestContext.GetDescription(request.RequestContext.ContentType));

            // Null when no serializer was found or the stream did not yield a DataContainer.
            return obj as DataContainer;
        }
    }

    /// <summary>
    /// Copy of internal structure from the DataContainerSerializerFactory class
    /// to return the expected serializer for the result output
    /// </summary>
    public static class ContainerSerializerFactoryGarviTra
    {
        /// <summary>
        /// Gets the serializer.
        /// </summary>
        /// <param name="uri">The uri.</param>
        /// <param name="method">The method.</param>
        /// <param name="contentTypes">The content types.</param>
        /// <param name="isRequest">if set to <c>true</c> [is request].</param>
        /// <returns></returns>
        public static ISDataSerializer GetSerializer(SDataUri uri, Sagede.Shared.Web.HttpMethod method, IEnumerable<ContentType> contentTypes, bool isRequest)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            SDataSerializerFactory factory = null;
            switch (uri.UrlType)
            {
                case SDataUrlType.QueryContainer: 
                    // At a query URL, a request body is read as a single container and a response
                    // as a set.
                    factory = isRequest ? QueryContainerSerializerFactory.Current : QueryContainerSetSerializerFactory.Current; 
                    break;
                case SDataUrlType.ResourceContainerSet: 
                    // Only GET on a set URL uses the set factory; other methods on it, such as
                    // POST, are treated as carrying one resource entry.
                    factory = method == Sagede.Shared.Web.HttpMethod.Get ? ResourceContainerSetSerializerFactory.Current : ResourceContainerSerializerFactory.Current; 
                    break;
                case SDataUrlType.ResourceContainer:
                    factory = ResourceContainerSerializerFactory.Current; 
                    break;
                case SDataUrlType.ServiceContainerSet: 
                    factory = ServiceContainerSerializerFactory.Current; 
                    break;
                case SDataUrlType.Container: 
                    factory = ResourceContainerSerializerFactory.Current; 
                    break;
            }

            // URL types without a case above get no serializer, and the caller sees null instead
            // of an exception.
            if (factory == null)
            {
                return null;
            }

            return factory.GetSerializer(contentTypes);
        }
    }
}
