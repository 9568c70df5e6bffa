/*
 * Deserializes the body of an SData request into a DataContainer or a DataContainerSet. Each
 * method builds a ContentType from the web request's content type and asks
 * ContainerSerializerFactoryVelbeRo for a serializer for the URI, HTTP method and that type. It
 * then reads the content stream with the given settings, logs the elapsed time and casts the
 * result. The two methods differ only in the target type.
 */
using System;
using System.Net.Mime;
using Sagede.Core.Data;
using Sagede.Core.Diagnostics;
using Sagede.Shared.ServiceModel;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Schema;
using Sagede.Shared.SData.Serialization;


namespace VelbeRo.OL.SData.SageCRMIntegration.Helper.Extensions
{
    public static class SDataRequestExtension
    {
        public static DataContainer GetContentAsDataContainerProperty(this SDataRequest request, SerializationSettings settings)
        {
            long tStart = HighResolutionTimer.Now();
            // The cast requires a WebRequestContext, and ContentType throws on a null, empty or
            // malformed string.
            ContentType localContentType = new ContentType(((WebRequestContext)request.RequestContext).ContentType);
            var serializer = ContainerSerializerFactoryVelbeRo.GetSerializer(request.RequestContext.ParsedUri, request.RequestContext.HttpMethod, new ContentType[1] { localContentType }, true);

            object obj = serializer?.ReadFromStream(request.ContentStream, new object[] { settings });
            DevInternalLogger.LogTime("DeserializeData", tStart, () => request.RequestContext.GetDescription(((WebRequestContext)request.RequestContext).ContentType));
            // Null when no serializer was found or the content is not a single container.
            return obj as DataContainer; 
        }
        
        public static DataContainerSet GetContentAsDataContainerSetRSCol(this SDataRequest request, SerializationSettings settings)
        {
            long tStart = HighResolutionTimer.Now();
            ContentType localContentType = new ContentType(((WebRequestContext)request.RequestContext).ContentType);
            var serializer = ContainerSerializerFactoryVelbeRo.GetSerializer(request.RequestContext.ParsedUri, request.RequestContext.HttpMethod, new ContentType[1] { localContentType }, true);

            object obj = serializer?.ReadFromStream(request.ContentStream, new object[] { settings });
            DevInternalLogger.LogTime("DeserializeData", tStart, () => request.RequestContext.GetDescription(((WebRequestContext)request.RequestContext).ContentType));
            // Null likewise when the content is not a set.
            return obj as DataContainerSet;
        }

    }
}
