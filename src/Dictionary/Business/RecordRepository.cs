using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Common;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.Dictionary.Business
{
    /// <summary>
    /// The record-keeping rules that categories and parameters share: records are scoped to their
    /// application, deleting only marks them, and reads are made without tracking.
    /// </summary>
    public abstract class RecordRepository<TEntity> where TEntity : ApplicationRecord
    {
        protected readonly DictionaryDbContext _context;
        private readonly string _notFound;

        protected RecordRepository(DictionaryDbContext context, string notFound)
        {
            _context = context;
            _notFound = notFound;
        }

        /// <summary>
        /// The records that are not deleted, of every application.
        /// </summary>
        protected IQueryable<TEntity> Records => _context.Set<TEntity>().AsNoTracking().Where(x => !x.IsDeleted);

        protected IQueryable<TEntity> Query(Guid applicationId) => Records.Where(x => x.ApplicationId == applicationId);

        public Task<TEntity> FindAsync(Guid applicationId, Guid id) => Query(applicationId).FirstOrDefaultAsync(x => x.Id == id);

        public Task<TEntity> FindAsync(Guid applicationId, string key) => Query(applicationId).FirstOrDefaultAsync(x => x.Key == key);

        /// <summary>
        /// Inserts the entity when no stored record has its Id, giving it a new Id when it has
        /// none; else updates the stored record.
        /// </summary>
        public async Task<TEntity> SaveAsync(Guid applicationId, TEntity entity, Guid userId)
        {
            entity.ApplicationId = applicationId;
            entity.ModifiedBy = userId;
            if (entity.Id == Guid.Empty)
            {
                entity.Id = Guid.NewGuid();
            }
            if (await _context.Set<TEntity>().AnyAsync(x => x.Id == entity.Id))
            {
                _context.Update(entity);
            }
            else
            {
                _context.Add(entity);
            }
            await _context.SaveChangesAsync();
            return entity;
        }

        public async Task<TEntity> DeleteAsync(Guid applicationId, Guid id, Guid userId)
        {
            var deleted = await DeleteManyAsync(applicationId, new[] { id }, userId);
            return deleted.FirstOrDefault() ?? throw new ArgumentException(_notFound);
        }

        /// <summary>
        /// Deletes those of the ids that the application holds, skipping the others.
        /// </summary>
        public async Task<List<TEntity>> DeleteManyAsync(Guid applicationId, Guid[] ids, Guid userId)
        {
            var entities = await Query(applicationId).Where(x => ids.Contains(x.Id)).ToListAsync();
            foreach (var entity in entities)
            {
                entity.IsDeleted = true;
                entity.ModifiedBy = userId;
            }
            _context.UpdateRange(entities);
            await _context.SaveChangesAsync();
            return entities;
        }

        /// <summary>
        /// Filters by FullTextSearch (in Key or Value), sorts by Sort (a property name, descending
        /// with a leading '-', by Key when empty) and takes page CurrentPage (from 1) of PageSize.
        /// </summary>
        protected async Task<Pagination<TModel>> GetPageAsync<TModel>(IQueryable<TEntity> records, QueryModel query)
        {
            if (!string.IsNullOrEmpty(query.FullTextSearch))
            {
                records = records.Where(x => x.Key.Contains(query.FullTextSearch) || x.Value.Contains(query.FullTextSearch));
            }
            var sort = string.IsNullOrEmpty(query.Sort) ? "Key" : query.Sort.TrimStart('-');
            records = query.Sort?.StartsWith('-') == true
                ? records.OrderByDescending(x => EF.Property<object>(x, sort))
                : records.OrderBy(x => EF.Property<object>(x, sort));
            var totalRecords = await records.CountAsync();
            var page = await records.Skip((query.CurrentPage - 1) * query.PageSize).Take(query.PageSize).ToListAsync();
            return new Pagination<TModel>
            {
                Content = page.Select(x => x.AutoMap<TEntity, TModel>()).ToList(),
                CurrentPage = query.CurrentPage,
                PageSize = query.PageSize,
                TotalRecords = totalRecords,
                TotalPages = (totalRecords + query.PageSize - 1) / query.PageSize
            };
        }
    }
}
