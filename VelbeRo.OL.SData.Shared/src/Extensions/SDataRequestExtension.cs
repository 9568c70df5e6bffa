using System.Net.Mime;
using Sagede.Core.Data;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Serialization;
using Sagede.Core.Diagnostics;
using VelbeRo.OL.SData.Shared.InternalLogger;

namespace VelbeRo.OL.SData.Shared.Extensions
{
    /// <summary>
    /// Class SDataRequestExtension.
    /// </summary>
    public static class SDataRequestExtension
    {
        /// <summary>
        /// Gets the content as data container property.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="settings">The settings.</param>
        /// <returns>DataContainer.</returns>
        public static DataContainer GetContentAsDataContainerProperty(this SDataRequest request, SerializationSettings settings)
        {
            long tStart = HighResolutionTimer.Now();
            // Gives null when no serializer fits the URL type; ContentType throws on a missing or
            // malformed header. The reader is chosen from the
            // request's own URL and method.
            object item = ContainerSerializerFactory.GetSerializer(request.RequestContext.ParsedUri, request.RequestContext.HttpMethod, new[] { new ContentType(request.RequestContext.ContentType) }, true)?.ReadFromStream(request.ContentStream, settings);
            DevInternalLogger.LogTime("DeserializeData", tStart, () => request.RequestContext.GetDescription(request.RequestContext.ContentType));

            // Returns null when the body is not a single container, for example when a set was
            // posted.
            return item as DataContainer;
        }

        /// <summary>
        /// Gets the content as data container set batch.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="settings">The settings.</param>
        /// <returns>DataContainerSet.</returns>
        public static DataContainerSet GetContentAsDataContainerSetBatch(this SDataRequest request, SerializationSettings settings)
        {
            long tStart = HighResolutionTimer.Now();
            object item = ContainerSerializerFactory.GetSerializer(request.RequestContext.ParsedUri, request.RequestContext.HttpMethod, new[] { new ContentType(request.RequestContext.ContentType) }, true)?.ReadFromStream(request.ContentStream, settings);
            DevInternalLogger.LogTime("DeserializeData", tStart, () => request.RequestContext.GetDescription(request.RequestContext.ContentType));

            // Returns null when the serializer produced a single container instead of a set.
            return item as DataContainerSet;
        }
    }
}
