using System.Net;
using Sagede.Shared.SData;

namespace VelbeRo.OL.SData.Shared
{
    /// <summary>
    /// Provides SData relevant helpers.
    /// </summary>
    public static class SDataHelpers
    {
        /// <summary>
        /// Creates a <see cref="SDataResponse"/> that invalidates the Schema on the client-side.
        /// </summary>
        /// <returns><see cref="SDataResponse"/> object with notification url set to http://sage.de/confirmation/SchemaInvalidate</returns>
        public static SDataResponse CreateSchemaInvalidateResponse()
        {
            var response = SDataResponse.CreateEmptyResponse(HttpStatusCode.OK);
            // The client recognises schema invalidation by this exact notification text, so it
            // must not be reworded.
            response.ResponseContext.Notification = "http://sage.de/confirmation/SchemaInvalidate";
            return response;
        }
    }
}
