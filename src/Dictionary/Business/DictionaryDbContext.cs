/*
 * Gives Entity Framework Core the two tables of the dictionary, parameter categories and
 * parameters, which RecordRepository and its subclasses query and save.
 */
using GALREVAN.Dictionary.Entities;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.Dictionary.Business
{
    public class DictionaryDbContext : DbContext
    {
        public DictionaryDbContext(DbContextOptions<DictionaryDbContext> options) : base(options)
        {
        }

        public DbSet<SysParamCategory> SysParamCategories { get; set; }

        public DbSet<SysParam> SysParams { get; set; }
    }
}
