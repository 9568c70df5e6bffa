/*
 * Defines the result of the address service: the same Adresse and Mandant key as the request, plus
 * a result text and an error text. The sample subclass publishes this shape under a fixed name
 * without a list.
 */
namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsServiceDTO
{
using System;
using VelbeRo.OL.SData.SageCRMIntegration.Helper;
using Sagede.Shared.SData.Schema;

public class AdresseServiceResponse : AbstractServiceResource
{
    public AdresseServiceResponse()
    {
        CanPost = true;
        HasTemplate = true;
    }

    /// <summary>
    /// Sets the same flags as the parameterless constructor because it calls the named base
    /// constructor instead of that one.
    /// </summary>
    public AdresseServiceResponse(string name, string pluralName, bool createList) :
            base(name, pluralName, createList)
    {
        CanPost = true;
        HasTemplate = true;
    }

    public PropertyDefinition Adresse => new PropertyDefinition { Name = "Adresse", Type = BasicType.BasicInt32Type, IsMandatory = true, IsUniqueKey = true, CanPut = true, CanPost = true, CanGet = true, IsNillable = false, CanFilter = true, CanGroup = true };
    public PropertyDefinition Mandant => new PropertyDefinition { Name = "Mandant", Type = BasicType.BasicInt16Type, IsMandatory = true, IsUniqueKey = true, CanPut = true, CanPost = true, CanGet = true, IsNillable = false, CanFilter = true, CanGroup = true };
    /// <summary>
    /// ResultText and ErrorText set only a name and a type, leaving every flag at its default.
    /// </summary>
    public PropertyDefinition ResultText => new PropertyDefinition { Name = "ResultText", Type = BasicType.BasicStringType };
    public PropertyDefinition ErrorText => new PropertyDefinition { Name = "ErrorText", Type = BasicType.BasicStringType };
}

public class AdresseServiceResponseResource : AdresseServiceResponse
{
    public AdresseServiceResponseResource()
            : base("AdresseServiceResponseSample", "AdresseServiceResponseSample", false)
    {
    }
}
}
