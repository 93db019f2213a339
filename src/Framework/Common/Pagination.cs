using System.Collections.Generic;

namespace GALREVAN.Framework.Common
{
    /// <summary>
    /// One page of records, with the totals of the whole match.
    /// </summary>
    public class Pagination<T>
    {
        public List<T> Content { get; set; }

        public int CurrentPage { get; set; }

        public int PageSize { get; set; }

        public int TotalRecords { get; set; }

        public int TotalPages { get; set; }
    }
}
