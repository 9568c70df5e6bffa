/*
 * Tags a property or parameter with an SData Relationship value. The constructor accepts any
 * object but requires an enum, and the two read-only properties report whether a relationship was
 * stored and whether it is Kind.
 */
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.CyneVo.Interface.Attributes
{
    using System;

    /// <summary>
    /// This attribute is used to add a special SData Relationship marker
    /// attribute to a property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    public class RelationshipAttribute : Attribute
    {
        public RelationshipAttribute(object relationship)
        {
            // Only checks that the argument's base type is Enum, so any enum type passes, not just
            // Relationship.
            if (relationship.GetType().BaseType != typeof(Enum))
                throw new ArgumentException("RelationshipAttribute");
            // An enum of a different type becomes null here, which leaves HasRelationship false
            // instead of throwing.
            Relationship = relationship as Relationship?;
        }

        public Relationship? Relationship { get; private set; }

        public bool HasRelationship
        {
            get { return Relationship.HasValue; }
        }

        public bool HasKindRelationship
        {
            get { return (Relationship.HasValue && (Relationship.Value == Sagede.Shared.SData.Schema.Relationship.Kind)); }
        }
    }
}
