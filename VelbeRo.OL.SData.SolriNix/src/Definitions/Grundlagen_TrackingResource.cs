/*
 * Describes an SData resource over SQL Server change tracking for the KHKGruppen table. Its query
 * returns every row changed since a given version, with the change metadata and the current row
 * joined in. GenericResourceFactory reads this query to derive the resource's properties from the
 * result columns. ResourceDataSource hands the query, the empty child mapping and the mandant flag
 * to a SimpleResourceDatasource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using VelbeRo.OL.SData.SolriNix.Helper;

using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SolriNix.Definitions
{    
    public class Grundlagen_TrackingResource 
        : AbstractGenericResourceTracking , IResourceDataSource
    {
        #region Constructor

        public Grundlagen_TrackingResource()
            : base("Grundlagen_Tracking", "Grundlagen_Tracking", true)
        {
            this.CanPost = true;
            this.CanPut = true;
            this.CanSearch = true;
            this.CanPageIndex = true;
            this.CanPageNext = true;
            this.CanPagePrevious = true;
        }
        #endregion

        #region Properties

        /// <summary>
        /// A fresh definition is built on each get, so changes made to one instance do not carry
        /// over to the next read; the 64-bit type matches the bigint versions of SQL Server change
        /// tracking.
        /// </summary>
        public PropertyDefinition LAST_SYNCHRONIZATION_VERSION
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "LAST_SYNCHRONIZATION_VERSION",
                    Label = "LAST_SYNCHRONIZATION_VERSION",
                    Type = BasicType.BasicInt64Type,
                    IsReadOnly = true,
                    IsMandatory = true,
                    IsUniqueKey = true,
                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true,
                    CanGroup = true,
                    CanSort = true
                };
            }
        }

        #endregion

        #region Public Members

        #region ChildResources

        /// <summary>
        /// Child resource navigation mapping.
        /// Kind of navigation to child resource needs to declare a parent to child relation
        /// base on a static jump within all childresources out of this property
        /// </summary>
        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            // Empty, so no child navigation is declared for this resource.
            get
            {
                return
                    new Dictionary<string, ParentToChildFields>();
            }
        }
        
        #endregion

        #region Datasource

        public bool IsMandantInDependedTAN
        {
            get 
            { 
                return false; 
            }
        }


        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder query = new StringBuilder();

                // C.Mandant, C.Typ and C.Gruppe get aliases because TTable.* repeats those column
                // names, and the factory wraps this query in a derived table, which rejects
                // duplicate column names.
                query.Append(@"Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, C.Mandant as SYS_CHANGE_Mandant, ");
                query.Append(@"C.Typ as SYS_CHANGE_Grundlagen_Typ, C.Gruppe as SYS_CHANGE_Grundlagen_Gruppe, TTable.* ");
                // CHANGETABLE(CHANGES ...) yields one row per primary key changed after the
                // version given as its second argument; the $[LAST_SYNCHRONIZATION_VERSION] token
                // occupies that argument.
                query.Append(@"from CHANGETABLE(CHANGES dbo.KHKGruppen, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                // The left join keeps rows for deleted records: their key and operation ('D') come
                // from the change table, while every TTable column is NULL.
                query.Append(@"Left JOIN KHKGruppen TTable ");
                query.Append(@"ON C.Mandant = TTable.Mandant and C.Typ = TTable.Typ and C.Gruppe = TTable.Gruppe ");

                return query.ToString();
            }
        }
        #endregion

        #endregion
    }
}
