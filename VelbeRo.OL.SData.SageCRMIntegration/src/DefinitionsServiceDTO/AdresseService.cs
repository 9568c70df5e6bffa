/*
 * Declares the AdresseService endpoint under $service/AdresseService, documented as creating and
 * updating an address. It prefers synchronous calls, never batches and offers a template.
 */
namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsServiceDTO
{
using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.SageCRMIntegration.Helper;

public class AdresseService : AbstractService
{
    public AdresseService()
        : base("AdresseService")
    {
        InvocationMode = InvocationMode.PreferSynchronous;
        BatchingMode = BatchingMode.Never;
        HasTemplate = true;
        Documentation = "Service zum Anlegen und Aktualisieren einer Adresse.";
        Path = "$service/AdresseService";
    }
}
}
