/*
 * Picks the SData serializer for a request or response from the URL type, the HTTP method and the
 * direction of the message. The chosen factory then selects the serializer that fits the given
 * content types.
 */
using Sagede.Core;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Serialization;
using Sagede.Shared.SData.Url;
using Sagede.Shared.SData.Xml.Serialization;
using Sagede.Shared.Web;
using System;
using System.Collections.Generic;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.Extensions
{
    public static class ContainerSerializerFactoryGarviTra
    {
        /// <summary>
        /// A null uri throws ArgumentNullException. Any URL type not named in the switch leaves the
        /// factory null, and the method then returns null instead of a serializer.
        /// </summary>
        public static ISDataSerializer GetSerializer(SDataUri uri, HttpMethod method, IEnumerable<System.Net.Mime.ContentType> contentTypes, bool isRequest)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            SDataSerializerFactory factory = null;
            switch (uri.UrlType)
            {
                case SDataUrlType.QueryOperand:
                    // Query operands use the single-container factory when a request is read and
                    // the container-set factory when a response is written.
                    factory = isRequest ? QueryContainerSerializerFactory.Current : QueryContainerSetSerializerFactory.Current;
                    break;
                case SDataUrlType.Resource:
                    // A GET on a resource produces a set of containers, such as a list of entries.
                    // Any other method on a resource uses the single-container factory.
                    factory = (method == HttpMethod.Get) ? ResourceContainerSetSerializerFactory.Current : ResourceContainerSerializerFactory.Current;
                    break;
                case SDataUrlType.ResourcePropertyList:
                    factory = ResourceContainerSerializerFactory.Current;
                    break;
                case SDataUrlType.Service:
                    factory = ServiceContainerSerializerFactory.Current;
                    break;
                case SDataUrlType.ResourceProperty:
                    factory = ResourceContainerSerializerFactory.Current;
                    break;
            }

            if (factory == null)
            {
                return null;
            }

            return factory.GetSerializer(contentTypes);
        }

    }
}
