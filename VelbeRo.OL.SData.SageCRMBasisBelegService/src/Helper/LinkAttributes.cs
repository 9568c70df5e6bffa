/*
 * Attributes that mark schema properties or parameters, one carrying an SData relationship kind
 * and one flagging a computed query column.
 */
using System;
using System.Web;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.Helper
{
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
  public class RelationshipAttribute : Attribute
  {
    /// <summary>
    /// Any enum value passes the base-type check, a non-enum argument throws ArgumentException, and
    /// an enum of a type other than Relationship leaves Relationship null, so HasRelationship is
    /// then false.
    /// </summary>
    public RelationshipAttribute(object relationship)
    {
      if (relationship.GetType().BaseType != typeof(Enum))
      {
        throw new ArgumentException("RelationshipAttribute");
      }

      Relationship = relationship as Relationship?;
    }

    public Relationship? Relationship { get; private set; }

    public bool HasRelationship
    {
      get { return Relationship != null; }
    }

    public bool HasKindRelationship
    {
      get { return Relationship != null && Relationship == Sagede.Shared.SData.Schema.Relationship.Kind; }
    }
  }

  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
  public class QueryComputedColumnAttribute : Attribute
  {
    public QueryComputedColumnAttribute()
    { 
    }
  }
}
