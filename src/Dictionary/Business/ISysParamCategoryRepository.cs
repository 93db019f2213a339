/*
 * The category operations, each scoped to one application, with the acting user recorded on every
 * write. SysParamCategoryRepository fulfils all of them, most through RecordRepository.
 */
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.Dictionary.Business
{
    public interface ISysParamCategoryRepository
    {
        Task<Pagination<SysParamCategoryModel>> GetAllAsync(Guid applicationId, SysParamCategoryQueryModel query);

        Task<SysParamCategory> FindAsync(Guid applicationId, Guid id);

        /// <summary>
        /// Looks up by Key among the application's undeleted categories and gives null when none
        /// matches.
        /// </summary>
        Task<SysParamCategory> FindAsync(Guid applicationId, string key);

        Task<SysParamCategory> SaveAsync(Guid applicationId, SysParamCategory entity, Guid userId);

        /// <summary>
        /// Throws ArgumentException with the text CategoryNotFound when the id is not an undeleted
        /// category of the application.
        /// </summary>
        Task<SysParamCategory> DeleteAsync(Guid applicationId, Guid id, Guid userId);

        Task<List<SysParamCategory>> DeleteManyAsync(Guid applicationId, Guid[] ids, Guid userId);
    }
}
