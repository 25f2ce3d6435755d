using System.Xml;

namespace HP.SupportFramework.Common.Utilities
{
    /// <summary>
    /// Loads, saves and edits the app's xml data files. Loads and saves run from several threads,
    /// so each one holds a lock while it touches the file.
    /// </summary>
    public static class XmlUtils
    {
        static readonly object fileLock = new object();

        /// <summary>
        /// Loads the file into doc when doc is null; otherwise saves doc to the file.
        /// </summary>
        public static void LoadOrSaveXMLDoc(ref XmlDocument doc, string file)
        {
            lock (fileLock)
            {
                if (doc == null)
                {
                    XmlDocument loaded = new XmlDocument();
                    loaded.Load(file);
                    doc = loaded;
                }
                else
                {
                    doc.Save(file);
                }
            }
        }

        public static XmlNode AddXmlNode(ref XmlDocument doc, string name, string value, XmlNode parent)
        {
            XmlNode node = doc.CreateElement(name);
            if (value != null)
            {
                node.InnerText = value;
            }
            return parent.AppendChild(node);
        }

        public static XmlNode AddOrUpdateXmlNode(ref XmlDocument doc, string name, string value, XmlNode parent)
        {
            XmlNode node = parent.SelectSingleNode(name);
            if (node == null)
            {
                return AddXmlNode(ref doc, name, value, parent);
            }
            node.InnerText = value;
            return node;
        }
    }
}
