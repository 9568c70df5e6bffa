/*
 * Derives from CreateBasisBelegServiceRequestDTO without adding any members; its only job is to
 * supply fixed arguments to the base constructor.
 */
using System.ComponentModel.Composition;
using System.Resources;
using Sagede.Shared.SData;
using Sagede.Shared.SData.MetaData;
using Sagede.Shared.SData.Providers;
using Sagede.Shared.SData.Schema;

using VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsServiceDTO;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService
{

    /// <summary>
    /// Derzeit ist kein Code notwendig.
    /// </summary>
    public class CreateBasisBelegServiceRequestDTOResource : CreateBasisBelegServiceRequestDTO
    {
        /// <summary>
        /// Passes the same sample name for both string arguments and false for the third.
        /// </summary>
        public CreateBasisBelegServiceRequestDTOResource()
            : base("CreateBasisBelegServiceRequestSample", "CreateBasisBelegServiceRequestSample", false)
        {
        }
    }
}
