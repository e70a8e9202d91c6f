/*
 * Read from the keyless RPTPermissions view, so Id is not a key.
 */
using System;

namespace Domain
{
    public class RPTPermission
    {
        public int Id { get; set; }
        public string RoleId { get; set; }
        public string Permission { get; set; }
        public bool IsActive { get; set; }
    }
}
