// Stand-in for the PList library, which no registry serves: only the members that
// RepairSystem calls. The parsing itself is handed on to plist-cil (Claunia.PropertyList).
using System.IO;
using Claunia.PropertyList;
using PList.Nodes;

namespace PList.Nodes
{
    /// <summary>
    /// A plist dictionary: nested dictionaries are DictionaryNode, other values their plain .NET form.
    /// </summary>
    public class DictionaryNode : System.Collections.Generic.Dictionary<string, object>
    {
    }
}

namespace PList
{
    public static class PList
    {
        /// <summary>
        /// Reads a plist (XML, binary or ASCII) from the stream's current position.
        /// </summary>
        public static object Load(Stream stream)
        {
            return Convert(PropertyListParser.Parse(stream));
        }

        private static object Convert(NSObject value)
        {
            var dictionary = value as NSDictionary;
            if (dictionary == null)
            {
                return value.ToObject();
            }
            var node = new DictionaryNode();
            foreach (var entry in dictionary)
            {
                node.Add(entry.Key, Convert(entry.Value));
            }
            return node;
        }
    }
}
