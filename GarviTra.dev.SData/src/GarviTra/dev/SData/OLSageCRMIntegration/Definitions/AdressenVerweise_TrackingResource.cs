/*
 * Describes a change-tracking resource over the KHKAdressenVerweise table. It pairs a read query
 * built on SQL Server's CHANGETABLE, which returns each key changed after a given version, with an
 * Int64 property whose name matches the $[LAST_SYNCHRONIZATION_VERSION] token in that query. The
 * query text is rebuilt as a new string on every read, and no child resources are declared.
 */
using System.Collections.Generic;
using garvitra.dev.SData.OLSageCRMIntegration.Helper;
using System.Text;
using Sagede.Shared.SData.Schema;

namespace garvitra.dev.SData.OLSageCRMIntegration.Definitions
{

    public class AdressenVerweise_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
    {

        public AdressenVerweise_TrackingResource()
            : base("AdressenVerweise_Tracking", "AdressenVerweise_Tracking", true)
        {

            // Turns on posting, putting, searching and index, next and previous paging through
            // flags of the base class; the constructor does nothing else.
            CanPost = true;
            CanPut = true;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        #region IResourceDefinition Members

        /// <summary>
        /// A new definition is built on every get. Int64 fits change-tracking versions, which SQL
        /// Server stores as bigint. The name is the same as the $[...] token in the query below.
        /// </summary>
        public PropertyDefinition LAST_SYNCHRONIZATION_VERSION { get { return new PropertyDefinition { Name = "LAST_SYNCHRONIZATION_VERSION", Label = "LAST_SYNCHRONIZATION_VERSION", Type = BasicType.BasicInt64Type, IsReadOnly = true, IsMandatory = true, IsUniqueKey = true, CanGet = true, IsNillable = false, CanFilter = true, CanGroup = true, CanSort = true }; } }
        

        /// <summary>
        /// Parent Child Resources.
        /// </summary>
        /// <value>Childresourcesparenttochildfields as a Dictionary`2&lt;String,ParentToChildFields&gt;.</value>
        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {

                // A fresh empty dictionary on each call, so this resource has no child resources.
                return new Dictionary<string, ParentToChildFields>
                    {
                        
                        
                    };

                
            }
        }
        #endregion

        #region IResourceDataSource Member

        /// <summary>
        /// Table or Query that should be returned by the resource
        /// </summary>
        /// <value>Resourcedatasourcequeryortable as a String.</value>
        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder sqlslect = new StringBuilder();

                

                // The key columns are aliased with a SYS_CHANGE_ prefix because TTable.* also
                // returns Mandant, Adresse, Verweis, Kategorie and Funktion, and the names would
                // clash otherwise. SYS_CHANGE_OPERATION is I, U or D.
                sqlslect.Append("Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, ");
                sqlslect.Append("C.Mandant as SYS_CHANGE_Mandant, C.Adresse as SYS_CHANGE_Adresse, ");
                sqlslect.Append("C.Verweis as SYS_CHANGE_Verweis, C.Kategorie as SYS_CHANGE_Kategorie, ");
                sqlslect.Append("C.Funktion as SYS_CHANGE_Funktion, ");
                sqlslect.Append("TTable.* ");
                // CHANGES returns one row per changed key, carrying its latest version. For
                // example, with the token set to 100, a row that existed before 100 and was edited
                // at 104 comes back once with SYS_CHANGE_VERSION 104 and operation U. The $[...]
                // token is not T-SQL and has to be replaced before the text is run.
                sqlslect.Append("from CHANGETABLE(CHANGES dbo.KHKAdressenVerweise, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                // A left join is used because a deleted key has no current row. Its TTable columns
                // come back NULL, while the SYS_CHANGE_ keys still identify it.
                sqlslect.Append("Left JOIN KHKAdressenVerweise TTable ");
                // The join uses every key column that CHANGETABLE returns, so each change meets at
                // most its own current row. The joined values are the current ones, not the values
                // at the change version.
                sqlslect.Append("ON C.Mandant = TTable.Mandant and C.Adresse = TTable.Adresse ");
                sqlslect.Append("and C.Verweis = TTable.Verweis and C.Kategorie = TTable.Kategorie ");
                sqlslect.Append("and C.Funktion = TTable.Funktion ");

                return sqlslect.ToString();
            }
        }

        #endregion

    }
}
