using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace VelbeRo.OL.SData.SageCRMIntegration.Helper.Factories
{
    /// <summary>
    /// The loaded assemblies whose marked classes the factories build: 003's own and the parts built on 003's Helper (002).
    /// The markers are 005's, shared with the other parts, so the factories don't take every loaded assembly.
    /// </summary>
    internal static class FactoryAssemblies
    {
        public static IEnumerable<Assembly> Loaded()
        {
            var own = typeof(FactoryAssemblies).Assembly;
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => a == own || a.GetReferencedAssemblies().Any(r => r.Name == own.GetName().Name));
        }
    }
}
