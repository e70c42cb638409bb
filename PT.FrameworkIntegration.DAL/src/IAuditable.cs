/*
 * Audit stamps for entities; DALBase reads treat any entity with a non-null DeletedTimestamp as
 * deleted and leave it out.
 */
using System;

namespace PT.FrameworkIntegration.DAL
{
    public interface IAuditable
    {
        DateTime? CreatedTimestamp { get; set; }
        DateTime? ModifiedTimestamp { get; set; }
        DateTime? DeletedTimestamp { get; set; }
        string CreatedUser { get; set; }
        string ModifiedUser { get; set; }
        string DeletedUser { get; set; }
        bool IsSoftDeletable { get; }
    }
}
