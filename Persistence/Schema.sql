-- Views and functions that the model maps with ToView or reads through SQL. Run once, right after
-- the tables are created.
CREATE SCHEMA IF NOT EXISTS dbo;

-- A role's permission grants, with the permission's name.
CREATE VIEW "RPTPermissions" AS
SELECT r."Id", r."RoleId", p."Nombre" AS "Permission", r."Activo" AS "IsActive"
FROM "RPTPermsRoles" r
JOIN "RPTPerms" p ON p."Id" = r."RPTPermsId";
