/*
 * Describes one column of a data service schema: its name, type, order, caption, length limit and
 * flags for key, read-only, nullability, filtering and allowed operations. Browsable(false) hides
 * most of these from property grids, and the derived display properties are left out of XML. Copy
 * round-trips the column through XML. Equality compares the name ignoring case together with the
 * column type.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.ComponentModel;

namespace VELTEVIK.Types
{
    [Serializable]
    public class VeltevikSchemaColumn 
    {
        // Properties
        public string Name
        {
            get;
            set;
        }

        public ColumnTypes ColumnType
        {
            get;
            set;
        }

        public int Order
        {
            get;
            set;
        }

        [Browsable(false)]
        public string Parameter
        {
            get;
            set;
        }

        [Browsable(false)]
        public string Caption
        {
            get;
            set;
        }

        [XmlIgnore()]
        public string FullName
        {
            get
            {
                // For Caption "Amount" and Name "amt" this gives "Amount (amt)"; a null or empty
                // Caption gives just the Name.
                if (!string.IsNullOrEmpty(Caption))
                {
                    return Caption + " (" + Name + ")";
                }
                return Name;
            }
        }

        [Browsable(false)]
        public int MaxLength
        {
            get;
            set;
        }

        [Browsable(false)]
        public bool IsUniqueKey
        {
            get;
            set;
        }

        [Browsable(false)]
        public bool ReadOnly
        {
            get;
            set;
        }
        [Browsable(false)]
        public bool Nillable
        {
            get;
            set;
        }
        [Browsable(false)]
        public bool CanFilter
        {
            get;
            set;
        }
        [Browsable(false)]
        public bool CanGet
        {
            get;
            set;
        }
        
        [Browsable(false)]
        public bool CanPost
        {
            get;
            set;
        }

        [Browsable(false)]
        public bool CanPut
        {
            get;
            set;
        }

        [Browsable(false)]
        public string RelationShip
        {
            get;
            set;
        }

        [Browsable(false)]
        public List<string> DropDowns
        {
            get;
            set;
        }

        // Methods
        public override string ToString()
        {
            return Name;
        }

        public VeltevikSchemaColumn Copy()
        {
            try
            {
                // Copies by passing this column through the XML serialize and deserialize helpers;
                // any failure is rethrown with the column name in the message and the cause as
                // inner exception.
                return VeltevikUtils.DeserializeFromXml<VeltevikSchemaColumn>(
                    VeltevikUtils.SerializeIntoXml<VeltevikSchemaColumn>(this));
            }
            catch (Exception ex)
            {
                throw new Exception("Copy Schemacolumn: " + ToString(),ex);
            }
        }

        public VeltevikColumn ToVeltevikColumn()
        {
            // Only Name, ColumnType and Order carry over to the new column.
            return new VeltevikColumn(Name, ColumnType) { Order = Order };
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            // An exact type check, so a subclass instance never counts as equal.
            if (obj.GetType() == typeof(VeltevikSchemaColumn))
            {
                VeltevikSchemaColumn s = (VeltevikSchemaColumn)obj;
                return s.Name.ToLower() == Name.ToLower() && s.ColumnType == ColumnType;
            }
            if (obj.GetType() == typeof(string))
            {
                // A string argument is converted with ToVeltevikString and counts as equal when it
                // matches Name ignoring case.
                if (((string)obj).ToVeltevikString().ToLower() == Name.ToLower()) return true;
            }
            return false;
           
        }

        public override int GetHashCode()
        {
            // Joins the lower-cased name with the type name, so columns that are equal under the
            // column-to-column rule hash alike.
            return string.Concat(Name.ToLower(), ColumnType.ToString()).GetHashCode();
        }



        [XmlIgnore()]
        public string ColumnTypeName
        {
            get
            {
                return VeltevikUtils.GetEnumDescription(ColumnType);
            }
        }


        [XmlIgnore()]
        public string DisplayMaxLength
        {
            get
            {
                // Only text-like types report a length; every other type gives an empty string.
                if (ColumnType == ColumnTypes.Char
                    || ColumnType == ColumnTypes.MultiString
                    || ColumnType == ColumnTypes.String
                    || ColumnType == ColumnTypes.Selection)
                {
                    // Zero, or 1073741823 and above, shows the localized "Unlimited"; MaxLength
                    // 255 shows "255".
                    if (MaxLength == 0 || MaxLength >= 1073741823)
                    {
                        return GlobalLocalizedStrings.Localize("Unlimited");
                    }
                    else
                    {
                        return MaxLength.ToString();
                    }
                }
                else
                {
                    return "";
                }
            }
        }
        // Constructors
        public VeltevikSchemaColumn()
        {
            // Name starts empty rather than null because Equals and GetHashCode call ToLower on
            // it.
            Name = "";
        }
        public VeltevikSchemaColumn(string _Name, ColumnTypes _Type) : this()
        {
            Name = _Name;
            ColumnType = _Type;
        }
    }

}
