using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace VELTEVIK.Types
{
	/// <summary>
	/// Allows the caching of XMLSerializers in program-wide scope.
	/// </summary>
	public class VeltevikXmlSerializerHelper
	{
		/// <summary>
		/// Instances exist only as cache entries created by GetSerializer.
		/// </summary>
		private VeltevikXmlSerializerHelper()
		{
		}

		#region Public properties

		/// <summary>
		/// Gets or sets the TargetType of the serializer. (Also used as a cache-key.)
		/// </summary>
		/// <value>The target type.</value>
		public Type TargetType { get; set; }

		/// <summary>
		/// Gets or sets the referenced-types of the serializer. (Also used as a cache-key.)
		/// </summary>
		/// <value>The referenced types.</value>
		public Type[] ReferencedTypes { get; set; }

		/// <summary>
		/// Gets or sets the serializer.
		/// </summary>
		/// <value>The serializer.</value>
		public XmlSerializer Serializer { get; set; }
		#endregion

		#region Static methods
		/// <summary>
		/// Gets the serializer for the specified targetType and referenced types from a pool or constructs and stores one in the pool
		/// if none can be found.
		/// </summary>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="referencedTypes">The referenced types.</param>
		/// <returns>An XmlSerializer instance.</returns>
		public static XmlSerializer GetSerializer(Type targetType, Type[] referencedTypes)
		{
			// A cached entry matches when its type is equal and it holds at least the requested
			// referenced types, so an entry built with more types can serve a request with fewer.
			// The list is static and guarded by a lock, and entries are never removed.
			lock (SerializerCache)
			{
			VeltevikXmlSerializerHelper existingSerializerCache =
				SerializerCache.Find(sc => sc.TargetType == targetType && sc.HasAllTypes(referencedTypes));

			if (existingSerializerCache == null)
			{
				// Constructing an XmlSerializer with extra types is costly, so each new
				// combination is built once and kept for the life of the process.
				VeltevikXmlSerializerHelper newSerializerCache = new VeltevikXmlSerializerHelper()
				{
					TargetType = targetType,
					ReferencedTypes = referencedTypes,
					Serializer = new XmlSerializer(targetType, referencedTypes)
				};
				SerializerCache.Add(newSerializerCache);
				return newSerializerCache.Serializer;
			}
			else
			{
				return existingSerializerCache.Serializer;
			}
			}
		}

		/// <summary>
		/// Determines whether [contains] [the specified referenced types].
		/// </summary>
		/// <param name="referencedTypes">The referenced types.</param>
		/// <returns><c>true</c> if [contains] [the specified referenced types]; otherwise, <c>false</c>.</returns>
		private bool HasAllTypes(Type[] referencedTypes)
		{
			// A null or empty request is satisfied by any entry for the same target type.
			if (referencedTypes == null || referencedTypes.Length == 0)
				return true;
			// The request has at least one type here, so an entry without referenced types cannot
			// satisfy it.
			if (ReferencedTypes == null || ReferencedTypes.Length == 0)
				return false;
			for (int i = 0; i < referencedTypes.Length; i++)
			{
				if (ReferencedTypes.Count(t => t == referencedTypes[i]) <= 0)
					return false;
			}
			return true;
		}

		/// <summary>
		/// The serializer cache
		/// </summary>
		static List<VeltevikXmlSerializerHelper> SerializerCache = new List<VeltevikXmlSerializerHelper>();
		#endregion

	}
}
