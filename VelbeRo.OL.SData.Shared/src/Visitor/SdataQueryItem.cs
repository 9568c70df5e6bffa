/*
 * One recorded condition: field name, operator, formatted value text and a type for that value.
 */
using System;

namespace VelbeRo.OL.SData.Shared.Visitor
{
    public class SdataQueryItem
    {
        public string Name { get; set; }
        public string Operator { get; set; }
        public object Value { get; set; }
        public Type Valuetype { get; set; }
    }
}
