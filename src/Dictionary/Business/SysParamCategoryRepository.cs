/*
 * Category store built on RecordRepository: every read and write is scoped to the caller's
 * application. The CategoryNotFound text it passes on becomes the ArgumentException message that
 * DeleteAsync throws for an unknown id.
 */
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Common;
using System;
using System.Threading.Tasks;

namespace GALREVAN.Dictionary.Business
{
    public class SysParamCategoryRepository : RecordRepository<SysParamCategory>, ISysParamCategoryRepository
    {
        public SysParamCategoryRepository(DictionaryDbContext context) : base(context, "CategoryNotFound")
        {
        }

        /// <summary>
        /// Only the application's own undeleted categories are paged; no parent application is
        /// added here.
        /// </summary>
        public Task<Pagination<SysParamCategoryModel>> GetAllAsync(Guid applicationId, SysParamCategoryQueryModel query)
            => GetPageAsync<SysParamCategoryModel>(Query(applicationId), query);
    }
}
