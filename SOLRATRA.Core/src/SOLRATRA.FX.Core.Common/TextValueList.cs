using System.Collections.Generic;

namespace SOLRATRA.FX.Core.Common
{
    /// <summary>
    /// Named values in a fixed order, such as the tempos a device offers.
    /// </summary>
    public class TextValueList
    {
        public IList<KeyValuePair<string, int>> Items { get; }

        public TextValueList(IList<KeyValuePair<string, int>> items)
        {
            Items = items;
        }
    }
}
