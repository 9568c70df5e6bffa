/*
 * Chooses an SData serializer from the kind of URL being addressed and passes the content types to
 * the chosen factory. Query schema URLs use the single-query factory for requests and the
 * query-set factory for responses. Subproject resource sets, subproject resources, service
 * projects and plain resources each map to one fixed factory. Any other URL type leaves the
 * factory null, and the method then returns null instead of throwing.
 */
using System;
using System.Collections.Generic;
using Sagede.Shared.SData.Serialization;
using Sagede.Shared.SData.Url;
using Sagede.Shared.Web;

namespace VelbeRo.OL.SData.SageCRMIntegration.Helper
{
    public static class ContainerSerializerFactoryVelbeRo
    {
        public static ISDataSerializer GetSerializer(SDataUri uri, HttpMethod method, IEnumerable<System.Net.Mime.ContentType> contentTypes, bool isRequest)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            SDataSerializerFactory factory = null;
            switch (uri.UrlType)
            {
                case SDataUrlType.QuerySchema:
                    // isRequest only matters for query schema URLs; every other case picks the
                    // same factory for requests and responses.
                    factory = isRequest
                                  ?
                              QueryContainerSerializerFactory.Current
                                  :
                              QueryContainerSetSerializerFactory.Current;

                    break;

                case SDataUrlType.SubProjectResourceSet:
                    factory = ResourceContainerSetSerializerFactory.Current;
                    break;

                // Subproject resources and plain resources share the same resource container
                // factory.
                case SDataUrlType.SubProjectResource:
                    factory = ResourceContainerSerializerFactory.Current;
                    break;

                case SDataUrlType.ServiceProject:
                    factory = ServiceContainerSerializerFactory.Current;
                    break;

                case SDataUrlType.Resource:
                    factory = ResourceContainerSerializerFactory.Current;
                    break;
            }

            // The null-conditional call turns an unmapped URL type into a null result.
            return factory?.GetSerializer(contentTypes);
        }
    }
}
