/*
 * Holds one material as an ordered list of named assets, each paired with an int and a list of
 * string property pairs, plus a uid string. Get exposes the live list for filling; GetAsset picks
 * an asset by name or takes the first, GetPiece reads one property, and AddPieceToGeneric appends
 * to the first asset. These helpers catch exceptions and return null, a default pair or false.
 */
using System;
using System.Collections.Generic;

namespace BelroVio
{
    public class SolnoTecMaterial
    {
        List<KeyValuePair<string, KeyValuePair<int, List<KeyValuePair< string,string>>>>> _lstMaterialItems;
        public string uid { set; get; }
        public List<KeyValuePair<string, KeyValuePair<int, List<KeyValuePair<string, string>>>>> Get()
        {
            return _lstMaterialItems;
        }
        public List<KeyValuePair<string, string>> GetAsset(string strAssetName="")
        {
            List<KeyValuePair<string, string>> il;
            try
            {
                // An empty name selects index 0; an unknown name gives -1, and either -1 or an
                // empty list makes the indexer throw, caught below as a null result.
                int ip = (strAssetName == "") ? 0 : _lstMaterialItems.FindIndex(st => st.Key == strAssetName);
                il = _lstMaterialItems[ip].Value.Value;



            }
            catch (Exception)
            {
                il = null;
            }
            return il;
        }
        /// <summary>
        /// Returns the first pair whose key equals strProp; when none matches, Find returns a
        /// default pair with null key and value.
        /// </summary>
        public KeyValuePair<string, string> GetPiece(List<KeyValuePair<string, string>> asset,string strProp)
        {
            try
            {
                return asset.Find(st => st.Key == strProp);
            }
            catch (Exception)
            {
                return new KeyValuePair<string, string>();
            }
        }
        public bool AddPieceToGeneric(string strKey,string strValue)
        {
            try
            {
                // Targets whatever asset sits at index 0; with no assets GetAsset returns null,
                // Add throws, and the method returns false.
                GetAsset().Add(new KeyValuePair<string, string>(strKey,strValue));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public SolnoTecMaterial()
            {
            _lstMaterialItems = new List<KeyValuePair<string, KeyValuePair<int, List<KeyValuePair<string, string>>>>>();
            }
    }
}
