// Stand-in for the CRM connection plug-in (ConnectionTypes.SF): the CRM's records account, contact, product2,
// pricebookentry, sisturnover__c and the data-service store (sisdataservice, sisservicedata), each with its Id,
// LastModifiedDate and the veltevik_refidN__c / veltevik_statusN__c / veltevik_messageN__c fields of the client
// numbers 1 to 3, kept as tables in a database of the SQL Server stand-in; new records get CRM-style 18-character ids.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq;
using VELTEVIK.Types;

namespace VeltevikConnections
{
    [Serializable]
    public class SFConnection : TableConnection
    {
        static TableDef Crm(string name, string prefix, params string[] columns)
        {
            TableDef def = new TableDef(name, "crm_" + name, "LastModifiedDate", false, "Id").Col("Id nvarchar(18)").Col(columns).Col("LastModifiedDate datetime");
            for (int n = 1; n <= 3; n++)
                def.Col("veltevik_refid" + n + "__c nvarchar(50)", "veltevik_status" + n + "__c nvarchar(50)", "veltevik_message" + n + "__c nvarchar(255)");
            Prefixes[name] = prefix;
            return def;
        }

        static readonly Dictionary<string, string> Prefixes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        static readonly List<TableDef> tables = new List<TableDef>()
        {
            Crm("account", "001", "Name nvarchar(255)", "AccountNumber nvarchar(40)", "BillingStreet nvarchar(255)", "BillingPostalCode nvarchar(20)",
                "BillingCity nvarchar(40)", "BillingCountry nvarchar(80)", "Phone nvarchar(40)", "Website nvarchar(255)"),
            Crm("contact", "003", "AccountId nvarchar(18)", "Salutation nvarchar(40)", "FirstName nvarchar(40)", "LastName nvarchar(80)",
                "Department nvarchar(80)", "Phone nvarchar(40)", "Email nvarchar(80)"),
            Crm("product2", "01t", "Name nvarchar(255)", "ProductCode nvarchar(255)", "Description nvarchar(4000)", "IsActive bit"),
            Crm("pricebookentry", "01u", "Pricebook2Id nvarchar(18)", "Product2Id nvarchar(18)", "UnitPrice decimal(18,2)", "IsActive bit"),
            Crm("sisturnover__c", "a01", "Name nvarchar(80)", "Account__c nvarchar(18)", "Year__c int", "Turnover__c decimal(18,2)"),
            Crm("event", "00U", "Subject nvarchar(255)", "WhatId nvarchar(18)", "ActivityDateTime datetime", "Description nvarchar(4000)"),
            Crm("sisdataservice", "a02", "dase_id int", "dase_name nvarchar(255)", "dase_schemacolumns nvarchar(max)", "dase_permission nvarchar(255)",
                "dase_visible nvarchar(1)", "dase_displaymode nvarchar(50)", "dase_targetobject nvarchar(80)", "dase_deleted int"),
            Crm("sisservicedata", "a03", "seda_daseid int", "seda_targetid nvarchar(18)", "seda_datetime datetime", "seda_xml nvarchar(max)",
                "seda_isheading nvarchar(1)", "seda_checksum nvarchar(50)", "seda_deleted int")
        };

        public SFConnection()
        {
            ConnectionType = ConnectionTypes.SF;
        }


        protected override List<TableDef> Tables { get { return tables; } }

        /// <summary>Also a field of a parent record through its lookup field, as "Account.Name" on a contact (AccountId).</summary>
        protected override string FieldSql(TableDef Def, string Name)
        {
            int dot = Name.IndexOf('.');
            if (dot < 0) return base.FieldSql(Def, Name);
            string lookup = Def.Column(Name.Substring(0, dot) + "Id");
            TableDef parent = tables.Find(t => string.Equals(t.Name, Name.Substring(0, dot), StringComparison.OrdinalIgnoreCase));
            string column = parent == null ? null : parent.Column(Name.Substring(dot + 1));
            if (lookup == null || column == null) return null;
            return "(SELECT p.[" + column + "] FROM " + parent.Table + " p WHERE p.[Id] = [" + lookup + "])";
        }

        protected override object NewKey(SqlConnection Connection, TableDef Def)
        {
            string prefix;
            if (!Prefixes.TryGetValue(Def.Name, out prefix)) prefix = "a00";
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 15).ToUpperInvariant();
        }
    }
}
