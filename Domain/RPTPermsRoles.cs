/*
 * Grants one permission to a role id, with an Activo flag on each grant.
 */
using System;

namespace Domain
{
    public class RPTPermsRoles
    {
        public int Id { get; set; }
        public string RoleId { get; set; }
        public int RPTPermsId { get; set; }
        public RPTPerms RPTPerms { get; set; }
        public bool Activo { get; set; }
    }
}
