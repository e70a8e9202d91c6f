-- Views and functions that the model maps with ToView or reads through SQL. Run once, right after
-- the tables are created.
CREATE SCHEMA IF NOT EXISTS dbo;

-- A role's permission grants, with the permission's name.
CREATE VIEW "RPTPermissions" AS
SELECT r."Id", r."RoleId", p."Nombre" AS "Permission", r."Activo" AS "IsActive"
FROM "RPTPermsRoles" r
JOIN "RPTPerms" p ON p."Id" = r."RPTPermsId";

-- One row per movement with its account's type and its transaction type: the account type's code
-- and description, the movement's date, transaction type, account and value.
CREATE VIEW "CCTCuentas" AS
SELECT tc."CodigoTipoCuenta"::text AS "TipoDeCuenta", m."Fecha", tc."Descripcion",
       m."CodigoTipoTransaccion" AS "TipoTransaccion", m."Cuenta" AS "CodigoCuenta",
       tc."Descripcion" AS "TipoCuenta", m."Valor"
FROM "CCTMovimiento" m
JOIN "CCTCuenta" c ON c."IdCliente" = m."IdCliente" AND c."Cuenta" = m."Cuenta"
JOIN "CCTTiposDeCuenta" tc ON tc."CodigoTipoCuenta" = c."CodigoTipoCuenta"
JOIN "CCTTiposDeTransaccion" t ON t."CodigoTipoTransaccion" = m."CodigoTipoTransaccion";

-- The transaction types under the unquoted names that the given SQL uses, which PostgreSQL folds
-- to lower case (CCTMovimientos/Create.cs, ImportData/CreateAccountAndMovement.cs).
CREATE VIEW ccttiposdetransaccion AS
SELECT "CodigoTipoTransaccion" AS codigotipotransaccion, "Operacion" AS operacion
FROM "CCTTiposDeTransaccion";
