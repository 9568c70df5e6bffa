using VELTEVIK.Types;
using System.Linq;
using System.Xml;

namespace VELTEVIK.Common
{
	/// <summary>
	/// Provides basic XML methods
	/// </summary>
	public class VeltevikXmlWrapper
	{
		private XmlDocument Document;
		private XmlElement Root;

		public XmlNodeList NodeList { get; set; }

		public XmlNode Node { get; set; }
		public XmlNode ChildNode { get; set; }

		public VeltevikXmlWrapper()
		{
			Document = new XmlDocument();
			Document.XmlResolver = null;
		}

		public VeltevikXmlWrapper(string RootName)
			: this()
		{
			XmlDeclaration dec = Document.CreateXmlDeclaration("1.0", "UTF-16", "yes");
			Document.InsertBefore(dec, Document.DocumentElement);
			Root = Document.CreateElement(RootName);
			Document.AppendChild(Root);
		}

		public VeltevikXmlWrapper(string RootName, string Prefix, string Namespace) : this()
		{
			XmlDeclaration dec = Document.CreateXmlDeclaration("1.0", "UTF-16", "yes");
			Document.InsertBefore(dec, Document.DocumentElement);
			Root = Document.CreateElement(Prefix, RootName, Namespace);
			Document.AppendChild(Root);
		}

		public void LoadFromFile(string FilePath)
		{
			Document.Load(FilePath);
			Root = Document.DocumentElement;
		}

		public void LoadFromXml(string XmlString)
		{
			Document.LoadXml(XmlString);
			Root = Document.DocumentElement;
		}

		public void SaveToDisk(string FilePath)
		{
			Document.Save(FilePath);
		}

		public override string ToString()
		{
			return Document.InnerXml;
		}

		public string RootToString()
		{
			if (Root != null)
				return Root.OuterXml;
			else
				return "";
		}

		public string CursorToString()
		{
			if (Node != null)
				return Node.OuterXml;
			else
				return "";
		}

		public string CursorName
		{
			get
			{
				if (Node != null)
					return Node.Name;
				return "";
			}
		}

		public string CursorText
		{
			get
			{
				if (Node != null)
					return Node.InnerText;
				return "";
			}
		}

		public void RemoveAll()
		{
			if (Root != null)
			{
				Root.RemoveAll();
			}
		}

		public void RemoveCursor()
		{
			if (Node != null)
			{
				XmlNode p = Node.ParentNode;
				p.RemoveChild(Node);
				Node = p;
			}
		}

		/// <summary>
		/// Create a new node and link it to the root node
		/// </summary>
		/// <param name="TagName"></param>
		public void NewNode(string TagName)
		{
			if (Root != null)
			{
				Node = Document.CreateElement(TagName);
				Root.AppendChild(Node);
			}
		}

		/// <summary>
		/// Create a new node and link it to the root node
		/// </summary>
		/// <param name="TagName"></param>
		/// <param name="Value"></param>
		public void NewNode(string TagName, string Value)
		{
			if (Root != null)
			{
				Node = Document.CreateElement(TagName);
				Node.InnerText = Value;
				Root.AppendChild(Node);
			}
		}

		/// <summary>
		/// Append a new node to the current node and link it to its current position
		/// </summary>
		/// <param name="TagName"></param>
		public void NewNodeToCursor(string TagName)
		{
			if (Node != null)
			{
				ChildNode = Document.CreateElement(TagName);
				Node.AppendChild(ChildNode);
			}
		}

		/// <summary>
		/// Append a new node to the current node and link it to its current position
		/// </summary>
		/// <param name="TagName"></param>
		/// <param name="Value"></param>
		public void NewNodeToCursor(string TagName, string Value)
		{
			if (Node != null)
			{
				ChildNode = Document.CreateElement(TagName);
				ChildNode.InnerText = Value;
				Node.AppendChild(ChildNode);
			}
		}

		public void NewNodeX(string TagName, string Prefix, string Namespace)
		{
			if (Root != null)
			{
				if (string.IsNullOrEmpty(Prefix) == false)
					Node = Document.CreateElement(Prefix, TagName, Namespace);
				else
					Node = Document.CreateElement(TagName, Namespace);
				Root.AppendChild(Node);
			}
		}

		public void NewNodeToCursorX(string TagName, string Prefix, string Namespace)
		{
			if (Node != null)
			{
				if (string.IsNullOrEmpty(Prefix) == false)
					ChildNode = Document.CreateElement(Prefix, TagName, Namespace);
				else
					ChildNode = Document.CreateElement(TagName, Namespace);
				Node.AppendChild(ChildNode);
			}
		}

		public void NewNodeToCursorX(string TagName, string Value, string Prefix, string Namespace)
		{
			if (Node != null)
			{
				if (string.IsNullOrEmpty(Prefix) == false)
					ChildNode = Document.CreateElement(Prefix, TagName, Namespace);
				else
					ChildNode = Document.CreateElement(TagName, Namespace);
				ChildNode.InnerText = Value;
				Node.AppendChild(ChildNode);
			}
		}

		/// <summary>
		/// Moves the Cursor to the parent if it is not null
		/// </summary>
		public bool GoToParent()
		{
			if (Node != null)
			{
				if (Node.ParentNode != null)
				{
					Node = Node.ParentNode;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Moves the Cursor to the first entry in the list of connected nodes
		/// </summary>
		public bool GoToFirst()
		{
			if (Node != null)
			{
				if (Node.ParentNode != null)
				{
					if (Node.ParentNode.HasChildNodes == true)
					{
						Node = Node.ParentNode.FirstChild;
						return true;
					}
				}
			}
			else
				return GoToFirstChild();

			return false;
		}

		/// <summary>
		/// Moves the Cursor to the first child node
		/// </summary>
		public bool GoToFirstChild()
		{
			if (Node != null)
			{
				if (Node.HasChildNodes == true)
				{
					Node = Node.FirstChild;
					return true;
				}
			}
			else
			{
				if (Root != null && Root.HasChildNodes == true)
				{
					Node = Root.ChildNodes[0];
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Moves the Cursor to the last child node
		/// </summary>
		public bool GoToLastChild()
		{
			if (Node != null)
			{
				if (Node.HasChildNodes == true)
				{
					Node = Node.LastChild;
					return true;
				}
			}
			else
			{
				if (Root != null && Root.HasChildNodes == true)
				{
					Node = Root.ChildNodes[Root.ChildNodes.Count - 1];
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Moves the Cursor to the next element on the same level
		/// </summary>
		public bool GoToNext()
		{
			if (Node != null)
			{
				if (Node.NextSibling != null)
				{
					Node = Node.NextSibling;
					return true;
				}
			}
			return false;
		}

		public bool GoToChild(string Name)
		{
			if (Node != null)
			{
				if (Node.HasChildNodes == true)
				{
					foreach (XmlNode childnode in Node.ChildNodes)
					{
						if (childnode.Name == Name)
						{
							Node = childnode;
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Helper function that really only grabs one attribute
		/// </summary>
		/// <param name="Name"></param>
		public string GetAttributeFromCursor(string Name)
		{
			string Value = "";
			if (Node.Attributes != null)
			{
				XmlNode attributenode = Node.Attributes.GetNamedItem(Name);
				if (attributenode != null)
					Value = attributenode.Value;
			}
			return Value;
		}

		public string GetAttribute(string Name)
		{
			string Value = "";
			if (Root.Attributes != null)
			{
				XmlNode attributenode = Root.Attributes.GetNamedItem(Name);
				if (attributenode != null)
					Value = attributenode.Value;
			}
			return Value;
		}

		public void SetAttributeToCursor(string Name, string Value)
		{
			if (Node != null)
			{
				bool Found = false;
				foreach (XmlAttribute atrb in Node.Attributes)
				{
					if (atrb.Name == Name)
					{
						Found = true;
						atrb.Value = Value;
					}
				}

				if (!Found)
				{
					XmlAttribute xatrb = Document.CreateAttribute(Name);
					xatrb.Value = Value;
					Node.Attributes.Append(xatrb);
				}
			}
		}

		public void SetAttribute(string Name, string Value)
		{
			bool Found = false;
			foreach (XmlAttribute atrb in Root.Attributes)
			{
				if (atrb.Name == Name)
				{
					Found = true;
					atrb.Value = Value;
				}
			}

			if (Found == false)
			{
				XmlAttribute xatrb = Document.CreateAttribute(Name);
				xatrb.Value = Value;
				Root.Attributes.Append(xatrb);
			}
		}

		public void AppendElement(XmlNode NewNode)
		{
			Root.AppendChild(Document.ImportNode(NewNode, true));
		}

		public void AppendElement(string Xml)
		{
			XmlDocument xml = new XmlDocument();
			xml.XmlResolver = null;
			xml.LoadXml(Xml);
			AppendElement(xml.LastChild);
		}

		/// <summary>
		/// Imports the specified Node to active cursor.
		/// </summary>
		/// <param name="NewNode">The node to import</param>
		public void AppendElementToCursor(XmlNode NewNode)
		{
			if (Node != null)
				Node.AppendChild(Document.ImportNode(NewNode, true));
			else
				Root.AppendChild(Document.ImportNode(NewNode, true));
		}

		/// <summary>
		/// Imports XMLNode by an XML string to active cursor.
		/// </summary>
		/// <param name="Xml">The XML to import.</param>
		public void AppendElementToCursor(string Xml)
		{
			XmlDocument xml = new XmlDocument();
			xml.XmlResolver = null;
			xml.LoadXml(Xml);
			AppendElementToCursor(xml.LastChild);
		}
	}

}
