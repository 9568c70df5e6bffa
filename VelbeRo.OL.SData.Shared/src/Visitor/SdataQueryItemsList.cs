/*
 * Items in the order the visitor added them, comparisons interleaved with operator-only
 * separators.
 */
using System.Collections.Generic;

namespace VelbeRo.OL.SData.Shared.Visitor
{
    public class SdataQueryItemsList : List<SdataQueryItem>
    {
    }
}
