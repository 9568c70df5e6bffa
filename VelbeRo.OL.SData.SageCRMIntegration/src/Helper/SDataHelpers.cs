/*
 * Builds a fixed SData response: empty, status 200 OK, and carrying a schema-invalidate
 * notification so callers can confirm the invalidation.
 */
using System.Net;
using Sagede.Shared.SData;

namespace VelbeRo.OL.SData.SageCRMIntegration.Helper
{
    internal static class SDataHelpers
    {
        public static SDataResponse CreateSchemaInvalidateResponse()
        {
            SDataEmptyResponse response = Sagede.Shared.SData.SDataResponse.CreateEmptyResponse(System.Net.HttpStatusCode.OK);
            response.ResponseContext.Notification = "http://sage.de/confirmation/SchemaInvalidate";

            return response;
        }
    }
}
