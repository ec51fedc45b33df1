using System.Collections.Generic;

namespace BelroVio
{
    /// <summary>
    /// A material's appearance as a tree of key/value nodes, keyed in the export by Uid. The root
    /// always exists, also for a material that has no appearance asset.
    /// </summary>
    public partial class MaterialTree
    {
        public class Node
        {
            private readonly List<Node> m_children = new List<Node>();

            public string Type { get; set; }
            public KeyValuePair<string, string> content;

            public void SetKeyValue(string strKey, string strValue)
            {
                content = new KeyValuePair<string, string>(strKey, strValue);
            }

            public Node AddChild()
            {
                Node child = new Node();
                m_children.Add(child);
                return child;
            }

            /// <summary>
            /// The first direct child whose key is strKey, or null.
            /// </summary>
            public Node GetChild(string strKey)
            {
                return m_children.Find(st => st.content.Key == strKey);
            }

            /// <summary>
            /// The content of that child, or an empty pair when there is none, so callers compare
            /// the key that comes back with the one they asked for.
            /// </summary>
            public KeyValuePair<string, string> GetChildsContent(string strKey)
            {
                Node child = GetChild(strKey);
                return child == null ? new KeyValuePair<string, string>() : child.content;
            }
        }

        private readonly Node m_root = new Node();

        public string Uid { get; set; }

        public Node GetRoot()
        {
            return m_root;
        }
    }
}
