/*
 * Serves KHKKostenstellen as a resource that is open to post, put, search and paging. Three
 * property definitions tune its columns. KstPreset is spelled out in full, while Bezeichnung and
 * Verdichtung return empty definitions and carry their settings only in the override attribute.
 * The query passes every table column through and adds a change-version column per row.
 * IsMandantInDependedTAN returns false.
 */
using System.Collections.Generic;
using System.Text;
using VelbeRo.OL.SData.SolriNix.Helper;
using Sagede.Shared.SData.Provider.AdoNet.Sql.Resources;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SolriNix.Definitions
{
    public class KostenstellentraegerResource : AbstractGenericResource, IResourceDataSource
    {
        public PropertyDefinition KstPreset
        {
            // This is a one-character string that is mandatory, non-nillable, and usable for
            // filtering and grouping. Unlike the empty definitions below, it sets its own name and
            // type.
            get { return new PropertyDefinition {Name = "KstPreset", Label = "KstPreset", Type = BasicType.BasicStringType, MaxLength = 1, IsMandatory = true, CanGet = true, IsNillable = false, CanFilter = true, CanGroup = true}; }
        }

        /// <summary>
        /// The getter returns an empty definition, so mandatory and non-nillable come only from the
        /// attribute. Removing the attribute removes both settings.
        /// </summary>
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false)]
        public PropertyDefinition Bezeichnung { get { return new PropertyDefinition { }; } }

        /// <summary>
        /// DefaultValue is given as the string "0", not as a number.
        /// </summary>
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false, DefaultValue = "0")]
        public PropertyDefinition Verdichtung { get { return new PropertyDefinition { }; } }

        [QueryComputedColumn]
        public PropertyDefinition SYS_CHANGE_VERSION
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "SYS_CHANGE_VERSION", 
                    Label = "SYS_CHANGE_VERSION", 
                    CanPut = false, 
                    CanPost = false,
                    CanGet = true, 
                    Type = BasicType.BasicInt32Type,
                    TypeName = BasicType.BasicInt32Type.Name,
                    IsReadOnly = true
                };
            }
        }

        public KostenstellentraegerResource()
            : base("Kostenstellentraeger", "Kostenstellentraeger", true)
        {
            CanPost = true;
            CanPut = true;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get { return new Dictionary<string, ParentToChildFields> {}; }
        }

        public bool IsMandantInDependedTAN
        {
            get { return false; }
        }
        
        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                var dbquery = new StringBuilder();
                dbquery.Append("(Select Kst.*, ");
                // Each row runs this correlated subquery, matched on the composite key Mandant
                // plus KstStelle. ISNULL yields 0 when the row has no tracked change since version
                // 0.
                dbquery.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKKostenstellen, 0) C ");
                dbquery.Append("where C.Mandant = Kst.Mandant and C.KstStelle = Kst.KstStelle),0) as SYS_CHANGE_VERSION ");
                // Because of Kst.*, any column added to or removed from KHKKostenstellen changes
                // the columns this query returns.
                dbquery.Append("from KHKKostenstellen Kst With(Readuncommitted) )");
                return dbquery.ToString();
            }
        }
    }
}
