/*
 * Declares the InventurPositionPostService endpoint under $service/InventurPositionPostService. It
 * prefers synchronous calls, never batches, offers a template and carries its own Documentation
 * text.
 */
namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsServiceDTO
{
using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.SageCRMIntegration.Helper;

public class InventurPositionPostService : AbstractService
{
    public InventurPositionPostService()
        : base("InventurPositionPostService")
    {
        InvocationMode = InvocationMode.PreferSynchronous;
        BatchingMode = BatchingMode.Never;
        HasTemplate = true;
        Documentation = "Service zum Abfragen der Seriennummerinfos eines Artikels.";
        Path = "$service/InventurPositionPostService";
    }
}
}
