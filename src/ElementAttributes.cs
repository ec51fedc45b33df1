/*
 * Stores string attributes in named groups, keeping insertion order, and turns them into nested
 * JSON with one object per group. Keys are unique within a group: Add refuses duplicates rather
 * than overwriting. RemoveAfterGet drops a group once its last key is taken out.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BelroVio
{
    public class ElementAttributes
    {
        /// <summary>
        /// Lookups compare names with ordinal ==, so "Dim" and "dim" are different groups.
        /// </summary>
        protected class _attributeGroup
        {
            public string groupName { get; set; }
            public List<KeyValuePair<string, string>> lstAttributeItem;
        }

        protected List<_attributeGroup> attributes;

        public ElementAttributes()
        {
            attributes = new List<_attributeGroup>();
        }

        public bool Add(string strGroup, string strKey, string strValue)
        {
            // get id or create
            int idx = attributes.FindIndex(st => st.groupName == strGroup);
            // A new group is appended at the end, so the JSON output keeps groups in first-use
            // order.
            if (idx == -1)
            {
                _attributeGroup st1 = new _attributeGroup();
                st1.groupName = strGroup;
                st1.lstAttributeItem = new List<KeyValuePair<string, string>>();
                idx = attributes.Count;
                attributes.Add(st1);
            }

            // already in list
            if (IsExistAttribute(strGroup, strKey)) return false;

            attributes[idx].lstAttributeItem.Add(new KeyValuePair<string, string>(strKey, strValue));
            return true;
        }
        /// <summary>
        /// strValue is left unchanged when false is returned, so callers should set a fallback
        /// before calling.
        /// </summary>
        public bool Get(string strGroup, string strKey, ref string strValue)
        {
            int idx = attributes.FindIndex(st => st.groupName == strGroup);
            if (idx == -1) return false;

            int iidx = attributes[idx].lstAttributeItem.FindIndex(st => st.Key == strKey);
            if (iidx == -1) return false;

            strValue = attributes[idx].lstAttributeItem[iidx].Value;
            return true;
        }
        public bool RemoveAfterGet(string strGroup, string strKey, ref string strValue)
        {
            int idx = attributes.FindIndex(st => st.groupName == strGroup);
            if (idx == -1) return false;

            int iidx = attributes[idx].lstAttributeItem.FindIndex(st => st.Key == strKey);
            if (iidx == -1) return false;

            strValue = attributes[idx].lstAttributeItem[iidx].Value;
            attributes[idx].lstAttributeItem.RemoveAt(iidx);
            // Removing the emptied group makes IsExistGroup return false and drops the group from
            // the JSON.
            if (attributes[idx].lstAttributeItem.Count == 0) attributes.RemoveAt(idx);
            return true;
        }

        public JObject GetJsonObject()
        {
            JObject jo = new JObject();
            foreach(var att in attributes)
            {
                JObject jot = new JObject();
                // Because Add keeps keys unique, JObject.Add never sees a duplicate property name
                // here.
                foreach (var ss in att.lstAttributeItem) jot.Add(ss.Key, ss.Value);
                jo.Add(att.groupName, jot);
            }
            return jo;
        }

        public bool IsExistGroup(string strGroup)
        {
            return attributes.Any(st => st.groupName == strGroup);
        }
        public bool IsExistAttribute(string strGroup, string strKey)
        {
            int idx = attributes.FindIndex(st => st.groupName == strGroup);
            if (idx == -1) return false;

            int iidx = attributes[idx].lstAttributeItem.FindIndex(st => st.Key == strKey);
            if (iidx == -1) return false;
            return true;
        }
    }
}
