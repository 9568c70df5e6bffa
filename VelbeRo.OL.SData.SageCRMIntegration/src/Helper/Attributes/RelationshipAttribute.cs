/*
 * Attribute that tags a property or parameter with an SData Relationship. The constructor accepts
 * any enum and keeps it only as a Relationship value.
 */
using System;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMIntegration.Helper.Attributes
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    public class RelationshipAttribute : Attribute
    {
        public RelationshipAttribute(object relationship)
        {
            if (relationship.GetType().BaseType != typeof(Enum))
            {
                throw new ArgumentException("RelationshipAttribute");
            }
            else
            {
                this.Relationship = relationship as Relationship?;
            }
        }

        public Relationship? Relationship { get; private set; }

        public bool HasRelationship { get { return this.Relationship.HasValue; } }

        /// <summary>
        /// True only for Relationship.Kind. SpecificResourceFactory uses this to build the
        /// referenced resource before adding the property.
        /// </summary>
        public bool HasKindRelationship { get { return this.Relationship.HasValue? this.Relationship == Sagede.Shared.SData.Schema.Relationship.Kind : false; } }
    }
}
