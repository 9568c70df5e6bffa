/*
 * Defines the payload for posting an address: a key made of Adresse and Mandant, plus free-text
 * name and delivery-address fields. The base class supplies the resource identity, and both
 * constructors enable posting and a template. AdresseServiceRequestResource reuses the whole shape
 * under a fixed sample name without a list.
 */
namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsServiceDTO
{
using System;
using VelbeRo.OL.SData.SageCRMIntegration.Helper;
using Sagede.Shared.SData.Schema;

public class AdresseServiceRequest : AbstractServiceResource
{
    public AdresseServiceRequest()
    {
        CanPost = true;
        HasTemplate = true;
    }

    /// <summary>
    /// This constructor repeats the CanPost and HasTemplate settings because it calls the named
    /// base constructor instead of the parameterless one above. Without them, the flags would keep
    /// whatever values the base sets.
    /// </summary>
    public AdresseServiceRequest(string name, string pluralName, bool createList) :
            base(name, pluralName, createList)
    {
        CanPost = true;
        HasTemplate = true;
    }

    /// <summary>
    /// Adresse (Int32) and Mandant (Int16) are both mandatory, non-nillable unique keys, so the
    /// pair identifies one address.
    /// </summary>
    public PropertyDefinition Adresse => new PropertyDefinition { Name = "Adresse", Type = BasicType.BasicInt32Type, IsMandatory = true, IsUniqueKey = true, CanPut = true, CanPost = true, CanGet = true, IsNillable = false, CanFilter = true, CanGroup = true };
    public PropertyDefinition Mandant => new PropertyDefinition { Name = "Mandant", Type = BasicType.BasicInt16Type, IsMandatory = true, IsUniqueKey = true, CanPut = true, CanPost = true, CanGet = true, IsNillable = false, CanFilter = true, CanGroup = true };

    /// <summary>
    /// The text fields leave IsMandatory and IsNillable unset, so they take PropertyDefinition's
    /// defaults; none of them sets CanSort.
    /// </summary>
    public PropertyDefinition Matchcode => new PropertyDefinition { Name = "Matchcode", Type = BasicType.BasicStringType, CanPut = true, CanPost = true, CanGet = true, CanFilter = true, CanGroup = true };
    public PropertyDefinition Anrede => new PropertyDefinition { Name = "Anrede", Type = BasicType.BasicStringType, CanPut = true, CanPost = true, CanGet = true, CanFilter = true, CanGroup = true };
    public PropertyDefinition Name1 => new PropertyDefinition { Name = "Name1", Type = BasicType.BasicStringType, CanPut = true, CanPost = true, CanGet = true, CanFilter = true, CanGroup = true };
    public PropertyDefinition Name2 => new PropertyDefinition { Name = "Name2", Type = BasicType.BasicStringType, CanPut = true, CanPost = true, CanGet = true, CanFilter = true, CanGroup = true };
    public PropertyDefinition LieferZusatz => new PropertyDefinition { Name = "LieferZusatz", Type = BasicType.BasicStringType, CanPut = true, CanPost = true, CanGet = true, CanFilter = true, CanGroup = true };
    public PropertyDefinition LieferStrasse => new PropertyDefinition { Name = "LieferStrasse", Type = BasicType.BasicStringType, CanPut = true, CanPost = true, CanGet = true, CanFilter = true, CanGroup = true };
    public PropertyDefinition LieferLand => new PropertyDefinition { Name = "LieferLand", Type = BasicType.BasicStringType, CanPut = true, CanPost = true, CanGet = true, CanFilter = true, CanGroup = true };
    public PropertyDefinition LieferPLZ => new PropertyDefinition { Name = "LieferPLZ", Type = BasicType.BasicStringType, CanPut = true, CanPost = true, CanGet = true, CanFilter = true, CanGroup = true };
    public PropertyDefinition LieferOrt => new PropertyDefinition { Name = "LieferOrt", Type = BasicType.BasicStringType, CanPut = true, CanPost = true, CanGet = true, CanFilter = true, CanGroup = true };
}

/// <summary>
/// Publishes the request shape as a single-object resource named AdresseServiceRequestSample,
/// because createList is false.
/// </summary>
public class AdresseServiceRequestResource : AdresseServiceRequest
{
    public AdresseServiceRequestResource()
            : base("AdresseServiceRequestSample", "AdresseServiceRequestSample", false)
    {
    }
}
}
