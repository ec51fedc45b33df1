/*
 * Process-wide list pairing unknown category numbers with their names.
 */
using System.Collections.Generic;

namespace BelroVio
{
    public static class GlobalVars
    {
        public static List<KeyValuePair<int, string>> gLstUnknownCategory = new List<KeyValuePair<int, string>>();
    }
}
