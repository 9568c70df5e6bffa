/*
 * Declares the schema for the reply to posting an inventory count list position. It repeats the
 * request's three key fields and the item identifiers, and adds a number, a text and an error text
 * for the outcome. Like the request resource, it enables POST and the template flag in both
 * constructors.
 */
using System;
using System.Collections.Generic;
using Sagede.Core.Data;
using Sagede.OfficeLine.Data.Entities;
using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.SageCRMIntegration.Helper.Attributes;
using VelbeRo.OL.SData.SageCRMIntegration.Helper;

namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsServiceDTO
{
    /// <summary>
    /// Response schema; each property getter returns a freshly built `PropertyDefinition` that
    /// names one field of the reply.
    /// </summary>
    public class InventurPositionPostServiceResponse : AbstractServiceResource
    {
        /// <summary>
        /// Enables POST and the template flag.
        /// </summary>
        public InventurPositionPostServiceResponse()
        {
			this.CanPost = true;
			this.HasTemplate = true;
        }
        ///<summary>
        ///Use this constructor for sub service resource. 
        /// name = directory name of localization file - resources are found under the GetExecutingFolderPath()/resources/name path
        /// pluralName = name for the list
        /// createList = will Generate a List
        ///</summary>
        public InventurPositionPostServiceResponse(string name, string pluralName, bool createList) : base( name, pluralName, createList) 
        { 
 			// Sets the same flags on the sub-resource path, so both constructors behave alike.
 			this.CanPost = true;
			this.HasTemplate = true;        
		}

        /// <summary>
        /// The same three fields as in the request are mandatory, non-nillable unique keys, so a
        /// reply can be matched to the position it answers.
        /// </summary>
        public PropertyDefinition ZaehllisteID { get { return new PropertyDefinition { Name = "ZaehllisteID",  Type = BasicType.BasicInt32Type , IsMandatory = true , IsUniqueKey = true , IsNillable = false }; } }
        public PropertyDefinition Mandant { get { return new PropertyDefinition { Name = "Mandant",  Type = BasicType.BasicInt16Type , IsMandatory = true , IsUniqueKey = true , IsNillable = false }; } }
        public PropertyDefinition Position { get { return new PropertyDefinition { Name = "Position",  Type = BasicType.BasicInt32Type , IsMandatory = true , IsUniqueKey = true , IsNillable = false }; } }
        /// <summary>
        /// Item identifiers that may not be nil. `PlatzID` may be nil, as in the request.
        /// </summary>
        public PropertyDefinition Artikelnummer { get { return new PropertyDefinition { Name = "Artikelnummer",  Type = BasicType.BasicStringType , IsNillable = false }; } }
        public PropertyDefinition EanNummer { get { return new PropertyDefinition { Name = "EanNummer",  Type = BasicType.BasicStringType , IsNillable = false }; } }
        public PropertyDefinition AuspraegungID { get { return new PropertyDefinition { Name = "AuspraegungID",  Type = BasicType.BasicInt32Type , IsNillable = false }; } }
        public PropertyDefinition PlatzID { get { return new PropertyDefinition { Name = "PlatzID",  Type = BasicType.BasicInt32Type , IsNillable = true }; } }
        /// <summary>
        /// `ResultNumber`, `ResultText` and `ErrorText` are not mandatory but may not be nil, so
        /// whenever they appear they must carry a value.
        /// </summary>
        public PropertyDefinition ResultNumber { get { return new PropertyDefinition { Name = "ResultNumber", IsNillable = false, Type = BasicType.BasicInt32Type}; } }
        public PropertyDefinition ResultText { get { return new PropertyDefinition { Name = "ResultText", IsNillable = false, Type = BasicType.BasicStringType}; } }
        public PropertyDefinition ErrorText { get { return new PropertyDefinition { Name = "ErrorText", IsNillable = false, Type = BasicType.BasicStringType}; } }
    }
}
