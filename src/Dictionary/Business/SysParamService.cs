/*
 * Parameter store built on RecordRepository. It adds a listing that can span a parent application
 * and narrow to one category by key, and a lookup by Value; finds, saves and deletes come from the
 * base class.
 */
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Common;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.Dictionary.Business
{
    public class SysParamService : RecordRepository<SysParam>, ISysParamService
    {
        public SysParamService(DictionaryDbContext context) : base(context, "SysParamNotFound")
        {
        }

        /// <summary>
        /// The application's parameters, with its parent application's beside them when one is
        /// given; only those of the category with CategoryKey when that is given.
        /// </summary>
        public Task<Pagination<SysParamModel>> GetAllAsync(Guid applicationId, SysParamQueryModel query)
        {
            // Starts from Records rather than Query so that two applications can be admitted. With
            // ParentApplicationId null, the second comparison never holds, so only the caller's
            // own rows remain.
            var records = Records.Where(x => x.ApplicationId == applicationId || x.ApplicationId == query.ParentApplicationId);
            if (!string.IsNullOrEmpty(query.CategoryKey))
            {
                // The category check is a subquery in the same database query. It compares the
                // category's Key only, not its application, so a parent's parameter passes when
                // its own category has that key.
                records = records.Where(x => _context.SysParamCategories.Any(c => c.Id == x.CategoryId && c.Key == query.CategoryKey));
            }
            return GetPageAsync<SysParamModel>(records, query);
        }

        public Task<SysParam> FindByKeyAsync(Guid applicationId, string key) => FindAsync(applicationId, key);

        /// <summary>
        /// Like FindAsync, this reads only undeleted rows of the application.
        /// </summary>
        public Task<SysParam> FindByValueAsync(Guid applicationId, string value)
            => Query(applicationId).FirstOrDefaultAsync(x => x.Value == value);
    }
}
