/*
 * Holds one query condition: field name, operator, value and the value's type.
 */
using System;

namespace VelbeRo.OL.SData.SolriNix.Helper.Visitor {
	class SdataQueryItem {
		public string Name { get; set; }
		public string Operator { get; set; }
		public object Value { get; set; }
		public Type Valuetype { get; set; }
	}
}
