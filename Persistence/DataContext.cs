/*
 * Entity Framework Core context for the whole schema, built on the Identity context so that user,
 * role and claim tables come with it. Each DbSet exposes one domain type. OnModelCreating then
 * sets the keys EF Core cannot infer, fixes one table name, turns off key generation for code
 * tables and maps four read-only views. Types named only inside OnModelCreating still join the
 * model.
 */
using Domain;
using Domain.Procedure;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace Persistence
{
    public class DataContext : IdentityDbContext<AppUser>
    {
        /// <summary>
        /// Takes the provider and connection settings from the caller and passes them unchanged to
        /// the base context.
        /// </summary>
        public DataContext(DbContextOptions options) : base(options)
        {
        }

        /// <summary>
        /// A second set over the same AppUser table that the Identity base exposes as Users.
        /// </summary>
        public DbSet<AppUser> User { get; set; }
        public DbSet<Foto> Fotos { get; set; }
        public DbSet<SGPersona> SGPersona { get; set; }
        public DbSet<CATDelegacion> Delegaciones { get; set; }
        public DbSet<CATAnio> CATAnios { get; set; }
        public DbSet<CATMes> CATMeses { get; set; }
        public DbSet<EntityByRole> EntityByRole { get; set; }
        public DbSet<RPTPerms> RPTPerms { get; set; }
        public DbSet<RPTPermsRoles> RPTPermsRoles { get; set; }
        public DbSet<RPTPermission> RPTPermissions { get; set; }
        public DbSet<UVNotificaciones> UVNotificaciones { get; set; }
        public DbSet<UVEventos> UVEventos { get; set; }
        public DbSet<MELRATRAAcademica> MELRATRAAcademica { get; set; }
        public DbSet<MELRATRAComunidad> MELRATRAComunidad { get; set; }
        public DbSet<MELRATRARenglon> MELRATRARenglon { get; set; }
        public DbSet<MELRATRAEntidad> MELRATRAEntidad { get; set; }
        public DbSet<MELRATRADependencia> MELRATRADependencias { get; set; }
        public DbSet<CCTTiposDeCuenta> CCTTiposDeCuenta { get; set; }
        public DbSet<CCTTiposDeDocumento> CCTTiposDeDocumento { get; set; }
        public DbSet<CCTTiposDeTransaccion> CCTTiposDeTransaccion { get; set; }
        public DbSet<CCTTiposTransXTipoCta> CCTTiposTransXTipoCta { get; set; }
        public DbSet<CCTOperacionAutomatica> CCTOperacionAutomatica { get; set; }
        public DbSet<CCTCuenta> CCTCuenta { get; set; }
        /// <summary>
        /// Backed by a view, so this set is read-only.
        /// </summary>
        public DbSet<CCTCuentasView> CCTCuentas { get; set; }
        public DbSet<CCTMovimiento> CCTMovimiento { get; set; }
        public DbSet<CCTPlanCuotas> CCTPlanCuotas { get; set; }
        public DbSet<CCTVoucher> CCTVoucher { get; set; }
        public DbSet<CCTRecibo> CCTRecibo { get; set; }
        public DbSet<CCTExoneraciones> CCTExoneraciones { get; set; }
        public DbSet<CCTExoneracionesTransXCursos> CCTExoneracionesTransXCursos { get; set; }
        public DbSet<CCTCUR> CCTCURS { get; set; }
        /// <summary>
        /// EF Core names the table after the set, so the table is RIBTInap rather than RITInap.
        /// </summary>
        public DbSet<RITInap> RIBTInap { get; set; }
        public DbSet<CATTRansxCurso> CATTRansxCurso { get; set; }
        public DbSet<CATCursos> CATCursos { get; set; }
        public DbSet<CATEdiciones> CATEdiciones { get; set; }
        public DbSet<CATCatedraticos> CATCatedraticos { get; set; }
        public DbSet<CATFechaProceso> CATFechaProceso { get; set; }
        public DbSet<CATModulos> CATModulos { get; set; }
        public DbSet<CATInscripciones> CATInscripciones { get; set; }
        public DbSet<CATDocumentosXEstudiantes> CATDocumentosXEstudiantes { get; set; }
        public DbSet<CATTrimestres> CATTrimestres { get; set; }
        public DbSet<CATSolicitudAsignacionDocentes> CATSolicitudAsignacionDocentes { get; set; }
        public DbSet<UsersCourses> usersCourses { get; set; }
        public DbSet<Degree> Diplomas { get; set; }
        public DbSet<VStudentsGrade> VStudentsGrades { get; set; }
        public DbSet<CATSolicitudConvenio> CATSolicitudConvenios { get; set; }
        public DbSet<CATConvenios> CATConvenios { get; set; }
        public DbSet<CATConveniosFiles> CATConveniosFiles { get; set; }
        public DbSet<CATCoti> Cotizaciones { get; set; }
        public DbSet<FileStorageBlob> FileStorageBlobs { get; set; }
        public DbSet<CATFile> CATFiles { get; set; }
        public DbSet<Boleta> Boletas { get; set; }
        public DbSet<SGPersonaCurso> SGPersonaCursos { get; set; }
        public DbSet<CATCurso> CATCurso { get; set; }
        public DbSet<ReportEnrollment> ReportEnrollment { get; set; }

        /// <summary>
        /// EF Core builds and caches the model once per context type, so this runs before first use
        /// rather than for each instance.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder builder)
        {
            // Must run first, because it configures the Identity tables and their keys. Without
            // it, AppUser and the role types lack keys and building the model fails.
            base.OnModelCreating(builder);

            // Overrides the default table name, which would otherwise come from the Delegaciones
            // set.
            builder.Entity<CATDelegacion>().ToTable("CATDelegacion");
            // These types have no Id property, so each key is named here. Without these lines, EF
            // Core throws when it builds the model.
            builder.Entity<SGPersona>().HasKey(x => x.AppUserId);
            builder.Entity<MELRATRAAcademica>().HasKey(x => x.IdAcademica);
            builder.Entity<MELRATRAComunidad>().HasKey(x => x.IdComunidad);
            builder.Entity<MELRATRARenglon>().HasKey(x => x.IdRenglon);
            builder.Entity<MELRATRAEntidad>().HasKey(x => x.IdEntidad);
            // This type and the four after it have no DbSet. Calling Entity still registers each
            // one in the model.
            builder.Entity<MELRATRADepartamento>().HasKey(x => x.IdDeparta);
            builder.Entity<MELRATRAMunicipio>().HasKey(x => x.IdMunicipio);
            builder.Entity<MELRATRANacionalidad>().HasKey(x => x.IdNacionalidad);
            builder.Entity<MELRATRAIdentidad>().HasKey(x => x.IdIdentidad);
            builder.Entity<MELRATRAEstCivil>().HasKey(x => x.IdEstCivil);
            builder.Entity<CCTTiposDeCuenta>().HasKey(x => x.CodigoTipoCuenta);
            // The key values are business codes, so the database must not generate them. Callers
            // must set every code, and a code left at 0 is inserted as 0.
            builder.Entity<CCTTiposDeCuenta>().Property(x => x.CodigoTipoCuenta).ValueGeneratedNever();
            builder.Entity<CCTTiposDeDocumento>().HasKey(x => x.CodigoTipoDocumento);
            builder.Entity<CCTTiposDeDocumento>().Property(x => x.CodigoTipoDocumento).ValueGeneratedNever();
            builder.Entity<CCTTiposDeTransaccion>().HasKey(x => x.CodigoTipoTransaccion);
            builder.Entity<CCTTiposDeTransaccion>().Property(x => x.CodigoTipoTransaccion).ValueGeneratedNever();
            // Composite key, so each pair of account type and transaction type can appear only
            // once.
            builder.Entity<CCTTiposTransXTipoCta>().HasKey(x => new { x.CodigoTipoCuenta, x.CodigoTipoTransaccion });
            // Including PeriodoInicial allows several rules for one account and transaction type.
            // For example, rules starting at periods 1 and 7 can coexist.
            builder.Entity<CCTOperacionAutomatica>().HasKey(x => new { x.IdCliente, x.Cuenta, x.CodigoTipoTransaccion, x.PeriodoInicial });
            builder.Entity<CCTCuenta>().HasKey(x => new { x.IdCliente, x.Cuenta });
            // Four-part key, so the same transaction number can repeat under another client,
            // account or transaction type.
            builder.Entity<CCTMovimiento>().HasKey(x => new { x.IdCliente, x.Cuenta, x.CodigoTipoTransaccion, x.NumeroTransaccion });
            // Id is not part of the key, but it still gets a PostgreSQL identity value by default.
            // An explicit value overrides that default.
            builder.Entity<CCTMovimiento>().Property(x => x.Id).UseIdentityByDefaultColumn();
            builder.Entity<CCTRecibo>().HasKey(x => x.Id_Recibo);
            builder.Entity<CCTExoneraciones>().HasKey(x => x.Idcontrol);
            // Keyless view mappings. These rows can be queried, but they cannot be added, updated
            // or deleted through the context.
            builder.Entity<RPTPermission>().HasNoKey().ToView("RPTPermissions");
            builder.Entity<CCTCuentasView>().HasNoKey().ToView("CCTCuentas");
            builder.Entity<VStudentsGrade>().HasNoKey().ToView("VStudentsGrades");
            builder.Entity<ReportEnrollment>().HasNoKey().ToView("ReportEnrollment");
        }
    }
}
