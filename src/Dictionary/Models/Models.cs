/*
 * Shapes that cross the API. The category and parameter views are filled by GetPageAsync through
 * AutoMap, matching property names on the entities, and the query models carry the paging, sort
 * and filter it reads.
 */
using System;

namespace GALREVAN.Dictionary.Models
{
    public class SysParamCategoryModel
    {
        public Guid Id { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }

        public string Note { get; set; }

        public int SortOrder { get; set; }

        public bool IsActive { get; set; }
    }

    public class SysParamModel
    {
        public Guid Id { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }

        public Guid? CategoryId { get; set; }

        /// <summary>
        /// No property of SysParam has this name, so AutoMap leaves it null unless something else
        /// fills it.
        /// </summary>
        public string CategoryKey { get; set; }
    }

    /// <summary>
    /// Paging, sort and application come from the request; FullTextSearch from the filter JSON.
    /// </summary>
    public class QueryModel
    {
        public string Sort { get; set; }

        /// <summary>
        /// GetPageAsync divides by this to count pages, so it must be above zero.
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// Counts from 1. Page 1 skips (1 - 1) * PageSize = 0 rows.
        /// </summary>
        public int CurrentPage { get; set; }

        public Guid? ApplicationId { get; set; }

        public string FullTextSearch { get; set; }
    }

    public class SysParamCategoryQueryModel : QueryModel
    {
    }

    public class SysParamQueryModel : QueryModel
    {
        public string CategoryKey { get; set; }

        /// <summary>
        /// Only SysParamService reads this. When it is null, the listing holds the caller's
        /// application alone.
        /// </summary>
        public Guid? ParentApplicationId { get; set; }
    }
}
