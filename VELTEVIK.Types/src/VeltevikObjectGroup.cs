/*
 * Groups VeltevikObject items under a name, with a bounds-checked indexer and flags that are true
 * when any member reports a value or an update. Copy makes a deep copy by serializing the group to
 * XML and reading it back.
 */
using System.Collections.Generic;
using System;
using System.Xml.Serialization;


namespace VELTEVIK.Types
{
    [Serializable()]
    public class VeltevikObjectGroup
    {
        /// <summary>
        /// Starts with an empty name and list; the chained constructors rely on this before setting
        /// the name and adding the first object.
        /// </summary>
        public VeltevikObjectGroup()
        {
            Name = "";
            Objects = new List<VeltevikObject>();
        }

        public VeltevikObjectGroup(string _Name) : this()
        {
            this.Name = _Name;
        }

        public VeltevikObjectGroup(string _Name, VeltevikObject _Object) : this(_Name)
        {
            this.Objects.Add(_Object);
        }

        public string Name { get; set; }

        public List<VeltevikObject> Objects { get; set; }

        /// <summary>
        /// Out-of-range reads return null and out-of-range writes are silently ignored, so the
        /// indexer never throws and cannot grow the list.
        /// </summary>
        public VeltevikObject this[int Index]
        {
            get
            {
                if (this.Objects != null && (this.Objects.Count > Index && Index >= 0))
                {
                    return this.Objects[Index];
                }

                return null;
            }
            set
            {
                if (this.Objects != null && this.Objects.Count > Index && Index >= 0)
                {
                    this.Objects[Index] = value;
                }
            }
        }

        public bool HasValue
        {
            get
            {
                if (this.Objects != null && this.Objects.Find(item => item.HasValue == true) != null)
                    return true;

                return false;
            }
        }

        public bool IsUpdated
        {
            get
            {
                if (this.Objects != null && this.Objects.Find(item => item.IsUpdated == true) != null)
                    return true;

                return false;
            }
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Failures are rethrown with the group name in the message and the original exception as
        /// the inner exception.
        /// </summary>
        public VeltevikObjectGroup Copy()
        {
            try
            {
                return VeltevikUtils.DeserializeFromXml<VeltevikObjectGroup>(VeltevikUtils.SerializeIntoXml<VeltevikObjectGroup>(this));
            }
            catch (Exception ex)
            {
                throw new Exception("Copy Objectgroup: " + this.ToString(), ex);
            }
        }
    }
}
