/*
 * Named permission catalog row that RPTPermsRoles references.
 */
using System;

namespace Domain
{
    public class RPTPerms
    {
        public int Id { get; set; }
        public string Nombre { get; set; }
    }
}
