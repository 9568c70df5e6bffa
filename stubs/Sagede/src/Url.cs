// Stand-in for the ERP SDK's SData URL model (Sagede.Shared.SData.Url, Sagede.Shared.Web): a
// request URL parsed into application, contract, dataset, resource collection, selector,
// property segments and query parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Sagede.Core.Expressions;

namespace Sagede.Shared.Web
{
    /// <summary>003 spells GET in capitals; both names are one value.</summary>
    public enum HttpMethod { Get, Post, Put, Delete, GET = Get }
}

namespace Sagede.Shared.SData.Url
{
    public enum SDataUrlType
    {
        Unknown, Dataset, ContractSchema, ResourceCollection, Resource, Property, Template, Batch,
        CollectionEntry, EntityName, ResourceCount, CollectionEntryCount,
        Query, QuerySet, Service, Tunnel, DataResource, ContentNode,
        Entities, FilteredEntities, NamedResource, Entry,
        // 003's names: Schema is the $schema URL; the others are switch cases it serializes for
        QuerySchema, SubProjectResourceSet, SubProjectResource, ServiceProject, Schema = ContractSchema
    }

    /// <summary>003 names ResourceKind Resource and NamedQuery Query.</summary>
    public enum SDataQuerySchemaType { None, Contract, ResourceKind, Service, NamedQuery, SubSchema, Resource = ResourceKind, Query = NamedQuery }

    public enum SDataPartialUrlType { ContractUrl, BasisServiceFolder, BaseUri, Service }

    public class SDataSchemaQueryInfo
    {
        public SDataQuerySchemaType SchemaType { get; set; }
        public string SubSchemaPath { get; set; }
        public string Version { get; set; }
    }

    public class SDataUriSegment
    {
        public string Text { get; set; }
        public string Parameter { get; set; }
        public bool HasParameter => !string.IsNullOrEmpty(Parameter);
    }

    public class SDataQueryParameters
    {
        public string Where { get; set; }

        /// <summary>The where-clause parsed anew on each read; null without one, a FormatException for a bad one.</summary>
        public IExpression WhereExpression => string.IsNullOrWhiteSpace(Where) ? null : new ExpressionTreeBuilder().Build(Where);

        public string OrderBy { get; set; }
        public List<string> SelectedFields { get; } = new List<string>();
        public int StartIndex { get; set; } = 1;
        public long? Count { get; set; }
        public string Include { get; set; }
    }

    /// <summary>
    /// http://host/sdata/{application}/{contract}/{dataset}[/{collection}[('selector')][/{property}[('parameter')]...]
    /// [/$template|/$batch|/$schema]][?where=&amp;orderBy=&amp;select=&amp;startIndex=&amp;count=&amp;include=&amp;version=]
    /// </summary>
    public class SDataUri
    {
        private static readonly Regex Segment = new Regex(@"^(?<text>[^(]+)(\((?<parameter>.*)\))?$");

        public SDataUri(string url)
        {
            Uri = new Uri(url);
            var segments = Uri.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToList();
            var start = segments.FindIndex(s => s.Equals("sdata", StringComparison.OrdinalIgnoreCase));
            if (start < 0 || segments.Count < start + 4) throw new UriFormatException("Not an SData URL (sdata/application/contract/dataset): " + url);
            Application = segments[start + 1];
            Contract = segments[start + 2];
            Dataset = segments[start + 3];
            var rest = segments.Skip(start + 4).ToList();
            var query = HttpUtility.ParseQueryString(Uri.Query);
            SDataQueryParameters.Where = query["where"];
            SDataQueryParameters.OrderBy = query["orderBy"];
            SDataQueryParameters.Include = query["include"];
            if (query["select"] != null) SDataQueryParameters.SelectedFields.AddRange(query["select"].Split(',').Select(f => f.Trim()).Where(f => f.Length > 0));
            if (query["startIndex"] != null) SDataQueryParameters.StartIndex = int.Parse(query["startIndex"]);
            if (query["count"] != null) SDataQueryParameters.Count = long.Parse(query["count"]);
            UrlType = SDataUrlType.Dataset;
            if (rest.Count > 0 && rest[0] == "$schema")
            {
                UrlType = SDataUrlType.ContractSchema;
                SchemaQueryInfo.SchemaType = SDataQuerySchemaType.Contract;
                SchemaQueryInfo.SubSchemaPath = string.Join("/", rest.Skip(1));
                SchemaQueryInfo.Version = query["version"];
                return;
            }

            if (rest.Count == 0) return;
            var collection = Segment.Match(rest[0]);
            ResourceCollection = collection.Groups["text"].Value;
            ResourceSelector = collection.Groups["parameter"].Value;
            UrlType = ResourceSelector.Length > 0 ? SDataUrlType.Resource : SDataUrlType.ResourceCollection;
            foreach (var segment in rest.Skip(1))
            {
                switch (segment)
                {
                    case "$template": UrlType = SDataUrlType.Template; break;
                    case "$batch": UrlType = SDataUrlType.Batch; break;
                    case "$schema":
                        UrlType = SDataUrlType.ContractSchema;
                        SchemaQueryInfo.SchemaType = SDataQuerySchemaType.ResourceKind;
                        break;
                    default:
                        var match = Segment.Match(segment);
                        PropertySegments.Add(new SDataUriSegment { Text = match.Groups["text"].Value, Parameter = match.Groups["parameter"].Value });
                        UrlType = ResourceCollection == "$service" ? SDataUrlType.Service : SDataUrlType.Property;
                        break;
                }
            }
        }

        public Uri Uri { get; }
        public string Application { get; }
        public string Contract { get; }
        public string Dataset { get; }
        public string ResourceCollection { get; } = string.Empty;
        public string ResourceSelector { get; } = string.Empty;
        public List<SDataUriSegment> PropertySegments { get; } = new List<SDataUriSegment>();
        public SDataUrlType UrlType { get; }
        public SDataQueryParameters SDataQueryParameters { get; } = new SDataQueryParameters();
        public SDataSchemaQueryInfo SchemaQueryInfo { get; } = new SDataSchemaQueryInfo();
        public string NamedQueryPath => PropertySegments.FirstOrDefault()?.Text;
        public string ServicePath => PropertySegments.FirstOrDefault()?.Text;
        public string TrackingID => HttpUtility.ParseQueryString(Uri.Query)["trackingID"];

        /// <summary>
        /// Whether the URL is of the given type; the entry and entity-name types of filters stand for
        /// an addressed entry (resource, property) and a named collection (list, template, batch).
        /// </summary>
        public bool Is(SDataUrlType type)
        {
            switch (type)
            {
                case SDataUrlType.CollectionEntry: return UrlType == SDataUrlType.Resource || UrlType == SDataUrlType.Property;
                case SDataUrlType.EntityName: return UrlType == SDataUrlType.ResourceCollection || UrlType == SDataUrlType.Template || UrlType == SDataUrlType.Batch;
                // 004's names: a collection, a collection with a where-clause, a named part of a collection, an addressed entry.
                case SDataUrlType.Entities: return UrlType == SDataUrlType.ResourceCollection;
                case SDataUrlType.FilteredEntities: return UrlType == SDataUrlType.ResourceCollection && SDataQueryParameters.Where != null;
                case SDataUrlType.NamedResource: return UrlType == SDataUrlType.Template || UrlType == SDataUrlType.Batch;
                case SDataUrlType.Entry: return UrlType == SDataUrlType.Resource || UrlType == SDataUrlType.Property;
                default: return UrlType == type;
            }
        }

        public Uri GetUriBySDataUrlType(SDataPartialUrlType type)
        {
            var path = Uri.AbsolutePath;
            var index = path.IndexOf("/" + Dataset, StringComparison.Ordinal);
            return new Uri(Uri, path.Substring(0, index) + "/" + (type == SDataPartialUrlType.BasisServiceFolder || type == SDataPartialUrlType.Service ? Dataset + "/$service/" : type == SDataPartialUrlType.BaseUri ? Dataset + "/" : ""));
        }

        public override string ToString() => Uri.ToString();
    }
}
