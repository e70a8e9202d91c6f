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

-- The grade book: the module, attendance and complement grades of each enrolment, filled in from
-- the course platform's grades.
CREATE TABLE "StudentsGrades" (
    "CATInscripcionesId" integer PRIMARY KEY REFERENCES "CATInscripciones" ("Id"),
    "ModuleI" numeric NOT NULL DEFAULT 0,
    "ModuleII" numeric NOT NULL DEFAULT 0,
    "ModuleIII" numeric NOT NULL DEFAULT 0,
    "ModuleIV" numeric NOT NULL DEFAULT 0,
    "Attendance" numeric NOT NULL DEFAULT 0,
    "Complement" numeric NOT NULL DEFAULT 0,
    "FechaDeEmision" timestamp NOT NULL DEFAULT now()
);

-- One row per graded student of a course (any of its editions), with the edition's dates and
-- first professor. The total is the sum of the grades, approved above 70 (as ListApprovedCourses
-- counts a course approved); TotalMax is the highest total of the course.
CREATE VIEW "VStudentsGrades" AS
SELECT t.*, max(t."TotalSum") OVER (PARTITION BY t."CourseId") AS "TotalMax", t."TotalSum" > 70 AS "IsApproved"
FROM (
    SELECT c."Id" AS "CourseId", c."Nombre" AS "CourseName",
           e."FechaDeInicioDuracion" AS "StartDate", e."FechaDeFinalizacionDuracion" AS "EndDate",
           k."Nombres" AS "Catedratico_firstName", k."Apellidos" AS "Catedratico_lastName",
           g."FechaDeEmision", s."Nombres" AS "FirstName", s."Apellidos" AS "LastName",
           g."ModuleI", g."ModuleII", g."ModuleIII", g."ModuleIV", g."Attendance", g."Complement",
           g."ModuleI" + g."ModuleII" + g."ModuleIII" + g."ModuleIV" + g."Attendance" + g."Complement" AS "TotalSum"
    FROM "StudentsGrades" g
    JOIN "CATInscripciones" i ON i."Id" = g."CATInscripcionesId"
    JOIN "CATEdiciones" e ON e."Id" = i."CATEdicionesId"
    JOIN "CATCursos" c ON c."Id" = e."CATCursosId"
    JOIN "SGPersona" s ON s."AppUserId" = i."AppUserId"
    LEFT JOIN LATERAL (
        SELECT p."Nombres", p."Apellidos"
        FROM "CATCatedraticos" x JOIN "SGPersona" p ON p."AppUserId" = x."SGPersonaId"
        WHERE x."CATEdicionesId" = e."Id"
        ORDER BY x."Id" LIMIT 1
    ) k ON true
) t;
