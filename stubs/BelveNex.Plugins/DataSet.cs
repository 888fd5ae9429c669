// Plain stand-in of the automation host's result table (not the real host).
using System.Collections.Generic;

namespace BelveNex.Plugins.Types
{
    public class DataSet
    {
        public DataSet(params string[] columns)
        {
            Columns = columns;
        }

        public string[] Columns { get; }

        public List<object[]> Rows { get; } = new List<object[]>();

        public object[] CreateRow(params object[] values)
        {
            return values;
        }
    }
}
