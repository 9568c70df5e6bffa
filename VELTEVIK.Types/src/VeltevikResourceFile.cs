/*
 * Describes one resource file for display: its names, type, description, modified date and byte
 * size, plus optional process and data service templates. FileTypeName shows the type through its
 * enum description. FileSizeDisplay scales the byte count into a short readable string.
 */
using VELTEVIK.Types;

namespace VELTEVIK.Types
{
    [System.Serializable]
    public class VeltevikResourceFile
    {
        // Properties
        public string FileName
        {
            get;
            set;
        }

        public string FullName
        {
            get;
            set;
        }

        public ResourceFileTypes ResourceFileType
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public ProcessBase ProcessTemplate
        {
            get;
            set;
        }

        public DataServiceBase DataServiceTemplate
        {
            get;
            set;
        }
        public System.DateTime ModifiedDate
        {
            get;
            set;
        }
        public double FileSize
        {
            get;
            set;
        }

        public string FileTypeName
        {
            get
            {
                return VeltevikUtils.GetEnumDescription(ResourceFileType);
            }
        }

        public string FileSizeDisplay
        {
            get
            {
                string[] Suffixes = "B|KB|MB|GB".Split('|');
                double dblSByte = FileSize;
                int i = 0;
                // Divides by 1024 while the value is at least 1024 and a larger suffix remains, so
                // the unit stops at GB. For example, 1536 becomes "1.5 KB", and 5 terabytes stays
                // as "5120 GB".
                while (dblSByte >= 1024 && i + 1 < Suffixes.Length)
                {
                    i += 1;
                    dblSByte /= 1024.0;
                }

                // The format keeps at most two decimals and drops trailing zeros, using the
                // current culture's decimal separator.
                return string.Format("{0:0.##} {1}", dblSByte, Suffixes[i]);
            }
        }

        // Constructors
        public VeltevikResourceFile()
        {
            ResourceFileType = ResourceFileTypes.Others;
        }
    }

}
