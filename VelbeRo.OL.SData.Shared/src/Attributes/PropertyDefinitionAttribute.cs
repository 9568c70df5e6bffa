using System;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.Shared.Attributes
{
    /// <summary>
    /// Class PropertyDefinitionAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    public class PropertyDefinitionAttribute : Attribute
    {
        private Relationship? _relationship;

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyDefinitionAttribute"/> class.
        /// </summary>
        public PropertyDefinitionAttribute()
        {
            // These defaults apply before any named arguments given on the attribute usage.
            // CanDelete, CanGroup and IsReadOnly start as false.
            this.CanFilter = true;
            this.CanSort = false;
            this.CanPut = true;
            this.CanGet = true;
            this.CanPost = true;
            this.IsNillable = false;
            this.IsMandatory = false;
            this.IsUniqueKey = false;
            this.IsCollection = false;
            // -1 means no maximum length; IsSetMaxLength treats 0 and above as set.
            this.MaxLength = -1;
        }

        /// <summary>
        /// Gets a friendly representation of the element.
        /// </summary>
        /// <value>The label.</value>
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the relationship.
        /// </summary>
        /// <value>The relationship.</value>
        public object Relationship
        {
            get
            {
                return this._relationship;
            }

            set
            {
                // Accepts any enum, but a value that is not a Relationship is stored as null
                // without an error. A null value throws a NullReferenceException here.
                if (value.GetType().BaseType != typeof(Enum))
                {
                    throw new ArgumentException("RelationshipAttribute");
                }

                this._relationship = value as Relationship?;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has relationship.
        /// </summary>
        /// <value><c>true</c> if this instance has relationship; otherwise, <c>false</c>.</value>
        public bool HasRelationship
        {
            get { return this._relationship.HasValue; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has kind relationship.
        /// </summary>
        /// <value><c>true</c> if this instance has kind relationship; otherwise, <c>false</c>.</value>
        public bool HasKindRelationship
        {
            get
            {
                // Only an Embedded relationship counts as a kind relationship; the factory builds
                // a child resource only for these.
                return this._relationship.HasValue && this._relationship == Sagede.Shared.SData.Schema.Relationship.Embedded && this._relationship.HasValue;
            }
        }

        /// <summary>
        /// Gibt an ob das schema kann gel√∂scht oder nicht werden kann.
        /// </summary>
        public bool CanDelete { get; set; }

        /// <summary>
        /// Gibt an ob ein Feld oder Resource zur gruppierung verwendet werden kann.
        /// </summary>
        public bool CanGroup { get; set; }

        /// <summary>
        /// Gibt an ob den Wert √§ndern kann (Put-Operation)
        /// </summary>
        public bool CanPut { get; set; }

        /// <summary>
        /// Gibt an ob ein eintrag erstellt werden darf
        /// </summary>
        public bool CanPost { get; set; }

        /// <summary>
        /// Gibt an ob den Wert gelesen werden kann
        /// </summary>
        public bool CanGet { get; set; }

        /// <summary>
        /// Gibt an ob ein Feld mit einem Filter verwendet werden kann.
        /// </summary>
        public bool CanFilter { get; set; }

        /// <summary>
        /// Gibt an ob ein Feld zum sortieren verwendet werden kann.
        /// </summary>
        public bool CanSort { get; set; }

        /// <summary>
        /// Gibt an das der Wert als collection gehandelt wird.
        /// </summary>
        public bool IsCollection { get; set; }

        /// <summary>
        /// Gibt an ob dieser Wert NULL sein darf
        /// </summary>
        public bool IsNillable { get; set; }

        /// <summary>
        /// Gibt an ob der Wert vom Typ Required ist (kann nicht null sein und muss von Leer bzw. Null verschieden sein
        /// </summary>
        public bool IsMandatory { get; set; }

        /// <summary>
        /// Gibt an das der Wert ein Key ist (Default als Group interpretiert wird)
        /// </summary>
        private bool _isUniqueKey;
        public bool IsUniqueKey
        {
            get
            {
                return this._isUniqueKey;
            }

            set
            {
                // Setting a unique key clears IsNillable, but clearing it later does not restore
                // IsNillable. Setting IsNillable after IsUniqueKey can make it true again, so the
                // order of named arguments matters.
                this.IsNillable &= !value; // set false if IsUniqueKey value is true
                this._isUniqueKey = value;
            }
        }

        /// <summary>
        /// Gibt an das der Wert read only ist
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets or sets the maximum length of this element
        /// </summary>
        public int MaxLength { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is set maximum length.
        /// </summary>
        /// <value><c>true</c> if this instance is set maximum length; otherwise, <c>false</c>.</value>
        public bool IsSetMaxLength
        {
            get { return this.MaxLength >= 0; }
        }

        /// <summary>
        /// Gets the name of the resource that is referenced by this element
        /// </summary>
        public string ResourceName { get; set; }
    }
}
