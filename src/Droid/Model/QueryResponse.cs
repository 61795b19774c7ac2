/*
 * One page of a paginated query result. It holds page position, item range and total count, with
 * the page's items in data.
 */
using System.Collections.Generic;
using System.Linq;

namespace AntiRupture
{
    public class QueryResponse<T>
    {
        public int total { get; set; }
        public int per_page { get; set; }
        public int current_page { get; set; }
        public int last_page { get; set; }
        public int from { get; set; }
        public int to { get; set; }
        public List<T> data { get; set; }
    }
}
