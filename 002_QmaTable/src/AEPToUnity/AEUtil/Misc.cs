/*
 * Removes the first parenthesised run of digits from a name: Layer(12) becomes Layer, a(1)(2)
 * becomes a(2), and a name with no match comes back unchanged.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace AEPToUnity.AEUtil
{
    public class Misc
    {
        public static string RemoveLayerIdFromName(string name)
        {
            string ret = name;
            var regex = new Regex(@"\(\d+\)", RegexOptions.IgnoreCase);
            var m = regex.Match(name);
            if (m.Success)
            {
                ret = ret.Remove(m.Index, m.Length);
            }

            return ret;
        }
    }
}
