using System;
using System.Collections.Generic;

namespace BelroVio
{
    /// <summary>
    /// Holds one material's appearance assets as an ordered list of named entries, each pairing an
    /// integer with a list of property name/value pairs.
    /// </summary>
    public class SolnoTecMaterial
    {
        List<KeyValuePair<string, KeyValuePair<int, List<KeyValuePair< string,string>>>>> _lstMatreialItems;
        public string uid { set; get; }
        public List<KeyValuePair<string, KeyValuePair<int, List<KeyValuePair<string, string>>>>> Get()
        {
            return _lstMatreialItems;
        }
        /// <summary>
        /// With an empty name the first entry is returned; any lookup failure, including an unknown
        /// name or an empty list, yields null instead of throwing.
        /// </summary>
        public List<KeyValuePair<string, string>> GetAssest(string strAssestName="")
        {
            List<KeyValuePair<string, string>> il;
            try
            {
                // An unknown name gives -1 from FindIndex, which makes the indexer throw and so
                // lands in the catch below.
                int ip = (strAssestName == "") ? 0 : _lstMatreialItems.FindIndex(st => st.Key == strAssestName);
                il = _lstMatreialItems[ip].Value.Value;



            }
            catch (Exception)
            {
                il = null;
            }
            return il;
        }
        /// <summary>
        /// Returns the first pair whose key equals strPorp; when none matches, Find returns a
        /// default pair with null key and value.
        /// </summary>
        public KeyValuePair<string, string> GetPiece(List<KeyValuePair<string, string>> assest,string strPorp)
        {
            try
            {
                return assest.Find(st => st.Key == strPorp);
            }
            catch (Exception)
            {
                return new KeyValuePair<string, string>();
            }
        }
        /// <summary>
        /// Always appends to the first asset, so that asset must be added before this is called;
        /// returns false when there is none.
        /// </summary>
        public bool AddPieceToGeneric(string strKey,string strValue)
        {
            try
            {
                GetAssest().Add(new KeyValuePair<string, string>(strKey,strValue));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public SolnoTecMaterial()
            {
            _lstMatreialItems = new List<KeyValuePair<string, KeyValuePair<int, List<KeyValuePair<string, string>>>>>();
            }
    }
}
