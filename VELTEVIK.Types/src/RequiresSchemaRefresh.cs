/*
 * Attribute holding one flag, set in its constructor, that says whether a schema refresh is
 * required.
 */
using System;

namespace VELTEVIK.Types
{
    public sealed class RequiresSchemaRefresh : Attribute
    {
        public bool RefreshIsRequired { get; private set; }

        public RequiresSchemaRefresh(bool requires)
        {
            this.RefreshIsRequired = requires;
        }
    }
}
