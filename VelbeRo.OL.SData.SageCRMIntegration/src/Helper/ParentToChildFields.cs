/*
 * Holds a list of field names linking parent to child.
 */
using System.Collections.Generic;

namespace VelbeRo.OL.SData.SageCRMIntegration.Helper
{
    public class ParentToChildFields : List<string>
    {
    }
}
