/*
 * Permission shapes: a role with permission names, a batch of updates by id, role and active flag,
 * a listing row that adds a Name, and an id-to-permission pair. The lists have no initialiser and
 * stay null until assigned.
 */
using System.Collections.Generic;

namespace Application.DTOs
{
    public class RPTPermissionsDto
    {
        public string RolId { get; set; }
        public List<string> Permisos { get; set; }
    }

    public class UpdateRPTPermissionsDto
    {
        public List<PermissionsClassDto> permisos { get; set; }
    }

    public class PermissionsClassDto
    {
        public int id { get; set; }
        public string RolId { get; set; }
        public bool is_active { get; set; }
    }

    public class ListPermissionsClassDto
    {
        public int id { get; set; }
        public string RolId { get; set; }
        public string Name { get; set; }
        public bool is_active { get; set; }
    }

    public class RPTPermsDto
    {
        public int Id { get; set; }
        public string Permiso { get; set; }
    }
}
