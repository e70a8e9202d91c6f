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

-- One row per enrolment: its edition (the Moodle course), the course and the enrolled person.
CREATE VIEW "ReportEnrollment" AS
SELECT e."Id" AS "CourseId", i."Id" AS "EnrollmentId", i."Id" AS "ReportEnrollmentId",
       c."CodigoCurso" AS "Code", e."FechaDeInicioDuracion" AS "fechaini", e."CodigoCuenta" AS "CodigoIns",
       p."Nombres" || ' ' || p."Apellidos" AS "FullName", p."Apellidos" AS "LastName", p."DPI",
       c."Nombre" AS "CourseName", e."NumeroEdicion"::text AS "NumberEdition", e."NombreEdicion" AS "Edition",
       i."FechaCreacion"
FROM "CATInscripciones" i
JOIN "CATEdiciones" e ON e."Id" = i."CATEdicionesId"
JOIN "CATCursos" c ON c."Id" = e."CATCursosId"
JOIN "SGPersona" p ON p."AppUserId" = i."AppUserId";

CREATE FUNCTION dbo.procEnrollmentReport() RETURNS SETOF "ReportEnrollment"
LANGUAGE sql STABLE AS $$ SELECT * FROM "ReportEnrollment" ORDER BY "ReportEnrollmentId" $$;

-- The enrolment registration report: each enrolment with the person, the edition and the course;
-- dates and flags as text.
CREATE VIEW dbo."EnrollmentRegistration" AS
SELECT i."Id", p."AppUserId", p."DPI", p."Nombres", p."Apellidos", p."Nombres" || ' ' || p."Apellidos" AS "NombreCompleto",
       p."FechaNacimiento", p."Genero", p."IdentidadCultural", p."ComunidadLinguistica", p."NIT", p."Nacionalidad",
       p."NumeroPasaporte", p."ReDepartamento", p."ReMunicipio", p."Celular", p."ProGradoAcademico",
       p."ProProfesionUOficio", p."ProColegioProfesional", p."ProNumeroColegiado", p."LabActividadEconomica",
       p."LabEntidad", p."LabDependencia", p."LabPuestoFuncional", p."LabRenglon", p."LabEmpresa", p."LabTelefono",
       e."NumeroEdicion", e."CodigoCuenta",
       e."FechaDeInicioInscripcion"::date::text AS "FechaDeInicioInscripcion",
       e."FechaDeFinalizacionInscripcion"::date::text AS "FechaDeFinalizacionInscripcion",
       e."FechaDeInicioDuracion"::date::text AS "FechaDeInicioDuracion",
       e."FechaDeFinalizacionDuracion"::date::text AS "FechaDeFinalizacionDuracion",
       e."CupoActual", e."EdicionEspecial"::text AS "EdicionEspecial", e."PreInscripcion"::text AS "PreInscripcion",
       e."AprobadoPor", i."Estado"::text AS "Estado", c."CodigoCurso", c."Nombre", c."Objetivos", c."Nivel",
       c."Modalidad", c."Contacto", i."FechaCreacion" AS "FechaRegistroCreacion"
FROM "CATInscripciones" i
JOIN "CATEdiciones" e ON e."Id" = i."CATEdicionesId"
JOIN "CATCursos" c ON c."Id" = e."CATCursosId"
JOIN "SGPersona" p ON p."AppUserId" = i."AppUserId";

-- The registration report of the enrolments made in one year; a null year gives all years.
CREATE FUNCTION fnEnrollmentReport(report_year int) RETURNS SETOF dbo."EnrollmentRegistration"
LANGUAGE sql STABLE AS $$
    SELECT * FROM dbo."EnrollmentRegistration"
    WHERE report_year IS NULL OR EXTRACT(YEAR FROM "FechaRegistroCreacion") = report_year
    ORDER BY "Id"
$$;
