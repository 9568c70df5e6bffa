/*
 * Builds an empty HTTP 200 response whose only content is a fixed schema-invalidation
 * notification.
 */
using Sagede.Shared.SData;
using System.Net;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.Helper
{
    public static class Helpers
    {
        public static SDataResponse CreateSchemaInvalidateResponse()
        {
            SDataEmptyResponse sDataEmptyResponse = SDataResponse.CreateEmptyResponse(HttpStatusCode.OK);
            sDataEmptyResponse.ResponseContext.Notification = "http://sage.de/confirmation/SchemaInvalidate";
            return sDataEmptyResponse;
        }
    }
}
