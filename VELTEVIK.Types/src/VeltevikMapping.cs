/*
 * Pairs a source and a target column, each addressed by a dot-separated path, and splits those
 * paths into object, group and link-type parts. The Target properties apply the same rules to
 * TargetPath.
 */
using System;
using System.Xml.Serialization;

namespace VELTEVIK.Types
{
    [Serializable]
    public class VeltevikMapping
    {
        /// <summary>
        /// Empty paths keep Split from failing on null, but the Substring-based properties still
        /// need at least one dot in the path.
        /// </summary>
        public VeltevikMapping()
        {
            SourcePath = "";
            TargetPath = "";
        }

        public string SourcePath { get; set; }

        public VeltevikSchemaColumn SourceColumn { get; set; }

        public string TargetPath { get; set; }

        public VeltevikSchemaColumn TargetColumn { get; set; }

        public string FullSourceObject
        {
            get
            {
                // Everything before the last dot, so "Account.Contacts.Link.Name" gives
                // "Account.Contacts.Link"; a path with no dot makes Substring throw
                // ArgumentOutOfRangeException.
                return SourcePath.Substring(0, SourcePath.LastIndexOf('.'));
            }
        }

        public string SourceObject
        {
            get
            {
                // Everything before the first dot, "Account" for that same path.
                return SourcePath.Substring(0, SourcePath.IndexOf('.'));
            }
        }

        public string SourceGroup
        {
            get
            {
                var Splits = SourcePath.Split('.');
                // A group needs at least three parts, so "Account.Name" gives null and
                // "Account.Contacts.Name" gives "Contacts".
                if (Splits.Length > 2)
                {
                    return Splits[1];
                }
                return null;
            }
        }

        public string SourceLinkType
        {
            get
            {
                var Splits = SourcePath.Split('.');
                // Four or more parts are needed, so "Account.Contacts.Link.Name" gives "Link".
                if (Splits.Length > 3)
                {
                    return Splits[2];
                }
                return null;
            }
        }

        public string FullTargetObject
        {
            get
            {
                return TargetPath.Substring(0, TargetPath.LastIndexOf('.'));
            }
        }

        public string TargetObject
        {
            get
            {
                return TargetPath.Substring(0, TargetPath.IndexOf('.'));
            }
        }

        public string TargetGroup
        {
            get
            {
                var Splits = TargetPath.Split('.');
                if (Splits.Length > 2)
                {
                    return Splits[1];
                }
                return null;
            }
        }

        public string TargetLinkType
        {
            get
            {
                var Splits = TargetPath.Split('.');
                if (Splits.Length > 3)
                {
                    return Splits[2];
                }
                return null;
            }
        }

        [XmlIgnore]
        public string Error { get; set; }
    }
}
