/*
 * Builds an empty HTTP 200 SData response whose notification is set to the fixed schema-invalidate
 * confirmation identifier.
 */
using System.Net;
using Sagede.Shared.SData;

namespace VelbeRo.OL.SData.CyneVo.Helper
{
    internal static class SDataHelpers
    {
        public static SDataResponse CreateSchemaInvalidateResponse()
        {
            var response = SDataResponse.CreateEmptyResponse(HttpStatusCode.OK);
            response.ResponseContext.Notification = "http://sage.de/confirmation/SchemaInvalidate";
            return response;
        }
    }
}
