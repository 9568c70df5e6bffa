/*
 * Wraps an XmlDocument in a cursor-style API: a root element, a current node moved by the GoTo
 * methods, and a current sub-node for one level of nested writes. Readers load a file or string,
 * walk the root's children and read attributes of the current node. Writers add children to the
 * root with NewNode, which also makes them current, then set attributes and save. Most members
 * return false or an empty string when there is no current node or root. GetAttributeFromCurrent,
 * GetAttribute, SetAttribute, AppendElement and InnerToString dereference them directly.
 */
using System.Xml;

namespace VELTEVIK.DataConversion
{
    public class XmlWrapper
    {
        #region Variablen, Enums

        private XmlDocument xmlDocument;
        /// <summary>
        /// Set by the rootName constructor or the Load methods; it stays null after the
        /// parameterless constructor until a load.
        /// </summary>
        public XmlElement rootElement;

        #endregion

        #region Properties

        public XmlNodeList CurrentNodes { get; set; }

        public XmlNode CurrentNode { get; set; }

        /// <summary>
        /// Only NewNodeToCurrent sets this, and only SetAttributeToCurrentSub uses it.
        /// </summary>
        public XmlNode CurrentSubNode { get; set; }


        /// <summary>
        /// For non-element nodes XmlNode.Name returns names such as "#text", so name comparisons
        /// skip them.
        /// </summary>
        public string CurrentName
        {
            get
            {
                if (CurrentNode != null)
                    return CurrentNode.Name;
                else
                    return "";
            }
        }

        public string CurrentText
        {
            get
            {
                if (CurrentNode != null)
                    return CurrentNode.InnerText;
                else
                    return "";
            }
        }

        public bool RootHasChilds
        {
            get
            {
                if (rootElement != null)
                    return rootElement.HasChildNodes;
                return false;
            }
        }


        #endregion

        #region Events

        #endregion

        #region Constructors

        public XmlWrapper()
        {
            xmlDocument = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by loaded XML are not
            // fetched.
            xmlDocument.XmlResolver = null;
        }

        /// <summary>
        /// The document is still empty, so DocumentElement is null and InsertBefore adds the
        /// declaration as the first child. The root element is appended after it.
        /// </summary>
        public XmlWrapper(string rootName)
        {
            xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;

            var decl = xmlDocument.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            xmlDocument.InsertBefore(decl, xmlDocument.DocumentElement);


            rootElement = xmlDocument.CreateElement(rootName);

            xmlDocument.AppendChild(rootElement);
        }

        public void LoadFromFile(string path)
        {
            xmlDocument.Load(path);
            rootElement = xmlDocument.DocumentElement;
        }

        /// <summary>
        /// Replaces the whole document and points rootElement at its root. CurrentNode keeps its
        /// old value, so navigation continues from that node.
        /// </summary>
        public void LoadFromXml(string xmlString)
        {
            xmlDocument.LoadXml(xmlString);
            rootElement = xmlDocument.DocumentElement;
        }

        #endregion

        #region Funktionen

        public void SaveToDisk(string path)
        {
            xmlDocument.Save(path);
        }

        /// <summary>
        /// Alles ab Document
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return xmlDocument.InnerXml;
        }

        /// <summary>
        /// Keine Dokumentattribute
        /// </summary>
        /// <returns></returns>
        public string InnerToString()
        {
            return rootElement.OuterXml;
        }

        /// <summary>
        /// XmlElement.RemoveAll drops the root's attributes as well as its children; the root
        /// element itself stays.
        /// </summary>
        public void RemoveAll()
        {
            if (rootElement != null)
                rootElement.RemoveAll();
        }

        public bool CurrentHasChilds
        {
            get
            {
                if (CurrentNode != null)
                    return CurrentNode.HasChildNodes;
                else
                    return false;
            }
        }

        /// <summary>
        /// The XPath is absolute, so it is evaluated from the document node rather than from the
        /// root. A plain name matches only a document element of that name. Returns true only if
        /// the root has children and at least one node matched.
        /// </summary>
        public bool SelectNodes(string name)
        {
            if (rootElement != null)
            {
                if (rootElement.HasChildNodes)
                {
                    CurrentNodes = rootElement.SelectNodes("/" + name);

                    if (CurrentNodes.Count > 0) return true;
                }
            }

            return false;
        }

        public string CurrentToString()
        {
            if (CurrentNode != null)
            {
                return CurrentNode.OuterXml;
            }
            else
                return "";
        }

        /// <summary>
        /// Appends a new element to the root and makes it current, so the next
        /// SetAttributeToCurrent calls target it. Nothing happens without a root.
        /// </summary>
        public void NewNode(string TagName)
        {
            if (rootElement != null)
            {
                CurrentNode = xmlDocument.CreateElement(TagName);
                rootElement.AppendChild(CurrentNode);
            }
        }

        public void NewNode(string TagName, string Value)
        {
            if (rootElement != null)
            {
                CurrentNode = xmlDocument.CreateElement(TagName);
                CurrentNode.InnerText = Value;
                rootElement.AppendChild(CurrentNode);
            }
        }
        /// <summary>
        /// The new child becomes CurrentSubNode while CurrentNode stays where it is.
        /// </summary>
        public void NewNodeToCurrent(string TagName)
        {
            if (CurrentNode != null)
            {
                CurrentSubNode = xmlDocument.CreateElement(TagName);
                CurrentNode.AppendChild(CurrentSubNode);
            }
        }

        /// <summary>
        /// Above the root element the parent is the XmlDocument itself, so one call too many leaves
        /// the cursor on the document node.
        /// </summary>
        public bool GoToParent()
        {
            if (CurrentNode != null)
            {
                if (CurrentNode.ParentNode != null)
                {
                    CurrentNode = CurrentNode.ParentNode;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Requires a current node. Returns "" both when the attribute is missing and when it is
        /// empty.
        /// </summary>
        public string GetAttributeFromCurrent(string name)
        {
            if (CurrentNode.Attributes != null)
            {
                XmlNode atr = CurrentNode.Attributes.GetNamedItem(name);
                if (atr != null)
                    return atr.Value;
            }

            return "";
        }

        public string GetAttribute(string name)
        {
            if (rootElement.Attributes != null)
            {
                XmlNode atr = rootElement.Attributes.GetNamedItem(name);
                if (atr != null)
                    return atr.Value;
            }

            return "";
        }

        /// <summary>
        /// Requires a root. Updates every attribute with a matching name, or appends a new one if
        /// none matched.
        /// </summary>
        public void SetAttribute(string name, string value)
        {
            bool found = false;
            foreach (XmlAttribute atr in rootElement.Attributes)
                if (atr.Name == name)
                {
                    found = true;
                    atr.Value = value;
                }

            if (!found)
            {
                var newAtr = xmlDocument.CreateAttribute(name);
                newAtr.Value = value;
                rootElement.Attributes.Append(newAtr);
            }
        }

        public void SetAttributeToCurrent(string name, string value)
        {
            if (CurrentNode != null)
            {
                bool found = false;
                foreach (XmlAttribute atr in CurrentNode.Attributes)
                    if (atr.Name == name)
                    {
                        found = true;
                        atr.Value = value;
                    }

                if (!found)
                {
                    var newAtr = xmlDocument.CreateAttribute(name);
                    newAtr.Value = value;
                    CurrentNode.Attributes.Append(newAtr);
                }
            }
        }

        public void SetAttributeToCurrentSub(string name, string value)
        {
            if (CurrentSubNode != null)
            {
                bool found = false;
                foreach (XmlAttribute atr in CurrentSubNode.Attributes)
                    if (atr.Name == name)
                    {
                        found = true;
                        atr.Value = value;
                    }

                if (!found)
                {
                    var newAtr = xmlDocument.CreateAttribute(name);
                    newAtr.Value = value;
                    CurrentSubNode.Attributes.Append(newAtr);
                }
            }
        }

        /// <summary>
        /// With a current node, moves to the parent's first child, which may be a text node.
        /// Without one, it starts at the root's first child via GoToFirstChild.
        /// </summary>
        public bool GoToFirst()
        {
            if (CurrentNode != null)
            {
                if (CurrentNode.ParentNode != null)
                {
                    if (CurrentNode.ParentNode.HasChildNodes)
                    {
                        CurrentNode = CurrentNode.ParentNode.FirstChild;
                        return true;
                    }
                }
            }
            else
            {
                return GoToFirstChild();
            }
            return false;
        }

        public bool GoToFirstChild()
        {
            if (CurrentNode != null)
            {
                if (CurrentNode.HasChildNodes)
                {
                    CurrentNode = CurrentNode.FirstChild;
                    return true;
                }
            }
            else
            {
                if (rootElement != null)
                    if (rootElement.HasChildNodes)
                    {
                        CurrentNode = rootElement.ChildNodes[0];
                        return true;
                    }
            }

            return false;
        }

        /// <summary>
        /// Returns false at the last sibling or when there is no current node, which ends the walk
        /// loops.
        /// </summary>
        public bool GoToNext()
        {
            if (CurrentNode != null)
                if (CurrentNode.NextSibling != null)
                {
                    CurrentNode = CurrentNode.NextSibling;
                    return true;
                }

            return false;
        }

        /// <summary>
        /// ImportNode with deep=true copies the node and its subtree into this document, so nodes
        /// from other documents can be appended. The source node is not moved.
        /// </summary>
        public void AppendElement(XmlNode node)
        {
            rootElement.AppendChild(xmlDocument.ImportNode(node, true));
        }

        /// <summary>
        /// Falls back to the root when there is no current node.
        /// </summary>
        public void AppendElementToCurrent(XmlNode node)
        {
            if (CurrentNode != null)
            {
                CurrentNode.AppendChild(xmlDocument.ImportNode(node, true));
            }
            else
            {
                rootElement.AppendChild(xmlDocument.ImportNode(node, true));
            }
        }

        /// <summary>
        /// Moves to the first child with exactly that name. Otherwise it leaves the cursor where it
        /// is and returns false.
        /// </summary>
        public bool GoToChild(string Name)
        {
            if (CurrentNode != null)
            {
                if (CurrentNode.HasChildNodes)
                {
                    foreach (XmlNode node in CurrentNode.ChildNodes)
                    {
                        if (node.Name == Name)
                        {
                            CurrentNode = node;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        #endregion

        #region Events

        #endregion

    }
}
