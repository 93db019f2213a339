/*
 * The parameter operations that SysParamService fulfils. Unlike the category contract, it adds a
 * lookup by Value, and its listing can take in a parent application's parameters and filter by
 * category key.
 */
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.Dictionary.Business
{
    public interface ISysParamService
    {
        Task<Pagination<SysParamModel>> GetAllAsync(Guid applicationId, SysParamQueryModel query);

        Task<SysParam> FindAsync(Guid applicationId, Guid id);

        Task<SysParam> FindByKeyAsync(Guid applicationId, string key);

        /// <summary>
        /// Searches only the application's undeleted parameters and gives null when none holds the
        /// value. With several matches, the query sets no order.
        /// </summary>
        Task<SysParam> FindByValueAsync(Guid applicationId, string value);

        Task<SysParam> SaveAsync(Guid applicationId, SysParam entity, Guid userId);

        Task<SysParam> DeleteAsync(Guid applicationId, Guid id, Guid userId);

        Task<List<SysParam>> DeleteManyAsync(Guid applicationId, Guid[] ids, Guid userId);
    }
}
