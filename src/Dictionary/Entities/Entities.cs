using System;

namespace GALREVAN.Dictionary.Entities
{
    /// <summary>
    /// The members that every record of an application holds; deleting a record only marks it.
    /// </summary>
    public abstract class ApplicationRecord
    {
        public Guid Id { get; set; }

        public Guid ApplicationId { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }

        public bool IsDeleted { get; set; }

        /// <summary>
        /// The user of the last save or delete.
        /// </summary>
        public Guid ModifiedBy { get; set; }
    }

    public class SysParamCategory : ApplicationRecord
    {
        public string Note { get; set; }

        public int SortOrder { get; set; }

        public bool IsActive { get; set; }
    }

    public class SysParam : ApplicationRecord
    {
        public Guid? CategoryId { get; set; }
    }
}
