using Sagede.OfficeLine.Data.Schema;
using Sagede.Shared.SData.Schema;
using System;

namespace VelbeRo.OL.SData.Shared.Extensions
{
    /// <summary>
    /// Class IsUserTableColumnTanDependentExtension.
    /// </summary>
    public static class IsUserTableColumnTanDependentExtension
    {
        /// <summary>
        /// Determines whether [is user table column tan dependent] [the specified column information].
        /// </summary>
        /// <param name="columnInfo">The column information.</param>
        /// <param name="resource">Instance of <see cref="ResourceDefinition"/>.</param>
        /// <param name="masterAssemblyName">Name of the master assembly.</param>
        /// <param name="factoryIsUserTableColumnTanDependent">The factory is user table column tan dependent.</param>
        /// <returns><c>true</c> if the specified column information is user table column tan dependent; otherwise, <c>false</c>.</returns>
        public static bool IsUserTableColumnTanDependent(this ColumnInfo columnInfo, ResourceDefinition resource, string masterAssemblyName, Func<string, string, string, bool> factoryIsUserTableColumnTanDependent)
        {
            // Passes the resource name first, then the column name, then the assembly name; the
            // delegate must expect that order.
            return factoryIsUserTableColumnTanDependent(((ElementDefinition)resource).Name, columnInfo.Name, masterAssemblyName);
        }
    }
}
