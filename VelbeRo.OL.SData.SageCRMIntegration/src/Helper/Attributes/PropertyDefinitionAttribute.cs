/*
 * Attribute that holds schema settings for one property or parameter, such as access flags, key
 * and nil rules, label, maximum length and an optional relationship. The constructor sets the
 * defaults, and two setters enforce their own rules.
 */
using Sagede.Shared.SData.Schema;
using System;

namespace VelbeRo.OL.SData.SageCRMIntegration.Helper.Attributes
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    public class PropertyDefinitionAttribute : Attribute
    {
        private Relationship? _relationship;
        private bool _isUniqueKey;

        /// <summary>
        /// Filter, get, put and post are on by default; CanDelete, CanGroup and IsReadOnly stay
        /// false.
        /// </summary>
        public PropertyDefinitionAttribute()
        {
            //defaults
            CanFilter = true;
            CanSort = false;

            CanPut = true;
            CanGet = true;
            CanPost = true;
            IsNillable = false;
            IsMandatory = false;
            IsUniqueKey = false;
            IsCollection = false;
        }

        public string Label { get; set; }

        /// <summary>
        /// Typed as object because attribute arguments cannot be nullable enums; an enum of another
        /// type is stored as no relationship.
        /// </summary>
        public object Relationship
        {
            get
            {
                return _relationship;
            }
            set
            {
                if (value.GetType().BaseType != typeof(Enum))
                    throw new ArgumentException("RelationshipAttribute");
                this._relationship = value as Relationship?;
            }
        }

        public bool HasRelationship { get { return _relationship.HasValue; } }

        public bool HasKindRelationship { get { return _relationship.HasValue ? _relationship == Sagede.Shared.SData.Schema.Relationship.Kind : false; } }

        public bool CanDelete { get; set; }

        public bool CanGroup { get; set; }

        public bool CanPut { get; set; }

        public bool CanPost { get; set; }

        public bool CanGet { get; set; }

        public bool CanFilter { get; set; }

        public bool CanSort { get; set; }

        public bool IsCollection { get; set; }

        public bool IsNillable { get; set; }

        public bool IsMandatory { get; set; }

        public bool IsUniqueKey
        {
            get { return _isUniqueKey; }
            set
            {
                // Setting true clears IsNillable, and setting false leaves it alone. The
                // IsNillable setter does not check back, so this only holds when IsNillable is set
                // first.
                this.IsNillable &= !value; //ensure not both can be active!
                this._isUniqueKey = value;
            }
        }

        public bool IsReadOnly { get; set; }

        public int? MaxLength { get; set; }
        /// <summary>
        /// Int form of MaxLength for attribute arguments. It reads -1 while unset, and any write,
        /// even -1, makes IsSetMaxLength true.
        /// </summary>
        public int SetMaxLength { get { return MaxLength ?? -1; } set { MaxLength = value; } }
        public bool IsSetMaxLength { get { return MaxLength.HasValue; } }

        public string ResourceName { get; set; }
    }
}
