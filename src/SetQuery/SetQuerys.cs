/*
 * Gathers read helpers over the data context: accounts as text arrays, fee plans and exemptions as
 * display rows, and lookups that map user ids and transaction codes to names. Two methods take
 * their own DataContext while the rest use the constructor's, and the display methods call the
 * name lookups once per row.
 */
using Application.CCTPlanCuota;
using Application.CCTExoneracion;
using Application.TranslateHelpers;
using Domain;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Persistence;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Application.SetQuery
{
    public class SetQuerys
    {
        private readonly DataContext _context;
        public SetQuerys()
        {
        }

        public SetQuerys(DataContext context)
        {
            _context = context;
        }

        /// <summary>
        /// The accounts of the user with this user name, each as the text columns IdCliente,
        /// Cuenta, Descripcion, CodigoTipoCuenta, SaldoActual and FechaUltimoMovimiento.
        /// </summary>
        public async Task<List<T>> GetUserAccountsAsync<T>(DataContext context, string userName)
        {
            var cuentas = await context.CCTCuenta
                .Join(context.Users, cuenta => cuenta.IdCliente, user => user.Id, (cuenta, user) => new { cuenta, user })
                .Where(x => x.user.UserName == userName)
                .Select(x => x.cuenta)
                .OrderBy(x => x.Cuenta)
                .ToListAsync();
            // Each account becomes a string array that reaches T through object, so T has to be
            // string[] or a type it converts to, such as object or IEnumerable<string>; any other
            // T throws InvalidCastException. The slashes in dd/MM/yyyy follow the current
            // culture's date separator.
            return cuentas.Select(x => (T)(object)new string[] {
                x.IdCliente, x.Cuenta, x.Descripcion, x.CodigoTipoCuenta.ToString(),
                x.SaldoActual.ToString(), x.FechaUltimoMovimiento.ToString("dd/MM/yyyy")
            }).ToList();
        }

        /// <summary>
        /// One row per fee plan, with its course, edition, account, transaction type and the user
        /// who registered it.
        /// </summary>
        public async Task<List<DetailDuesList.DetaildDues>> GetCCTDetilDues()
        {
            // Include brings each plan's edition and that edition's course in the same query, so
            // the mapping below reads their names without further loading.
            var planes = await _context.CCTPlanCuotas.Include(x => x.CATEdiciones.CATCursos).OrderBy(x => x.Id).ToListAsync();
            // The helper calls run for each plan after loading, each as its own lookup, so ten
            // plans can mean thirty extra queries. Find may answer from entities the context
            // already tracks.
            return planes.Select(x => new DetailDuesList.DetaildDues
            {
                Id = x.Id,
                Curso = x.CATEdiciones.CATCursos.Nombre,
                Edicion = x.CATEdiciones.NombreEdicion,
                Monto = x.Monto,
                Cuenta = x.CATEdiciones.CodigoCuenta,
                Transaccion = getTransactionName(x.CodigoTipoTransaccion),
                codigoTransaccion = x.CodigoTipoTransaccion,
                Fecha = x.FechaCobroProgramado,
                AplicaInscripcion = x.AplicaenInscripcion,
                ProcesoCargoAplicado = x.ProcesoCargosAplicado,
                FechaRegistro = x.FechaRegistro,
                UsuarioRegistra = getUserName(x.UsarioRegistra),
                nombreCompletoUsuarioRegistra = getFullName(x.UsarioRegistra)
            }).ToList();
        }

        public string getUserName(string userId)
        {
            var user = _context.Users.Find(userId);
            if(user != null){
                return user.UserName;
            }else{
                return null;
            }
        }

        public string getFullName(string userId)
        {
            // The user id is also the key of SGPersona, so a person row must share its key with
            // the user. The name is the first names, one space, then the surnames.
            var user = _context.SGPersona.Find(userId);
            if(user != null){
                return user.Nombres + ' ' + user.Apellidos;
            }else{
                return null;
            }
        }

        public string getTransactionName(int id)
        {
            // The first transaction type with this code supplies its description; if none matches,
            // the method returns null.
            var trans = _context.CCTTiposDeTransaccion.Where(x => x.CodigoTipoTransaccion == id).FirstOrDefault();
            if(trans != null){
                return trans.Descripcion;
            }else{
                return null;
            }
        }

        public bool findUser(string nit, string dpi)
        {
            // Returns true only when one person row matches both NIT and DPI; a match on just one
            // of them gives false.
            var persona = _context.SGPersona.Where(x => x.NIT == nit).Where(x => x.DPI == dpi).FirstOrDefault();
            return persona != null ? true : false;
        }

        // The detailed exemptions of one course (CATCursos.Id), with names and the state as text.
        public async Task<List<DetailedIndividualList.DetailedIndividualInfo>> ListExoneradosIndividualDetallada(DataContext context, int id)
        {
            // A second instance over the passed context lets getFullName run against that context
            // rather than the field.
            var nombres = new SetQuerys(context);
            var exoneraciones = await context.CCTExoneraciones.Include(x => x.CATEdiciones.CATCursos)
                .Where(x => x.CATEdiciones.CATCursosId == id).OrderBy(x => x.Idcontrol).ToListAsync();
            var response = new List<DetailedIndividualList.DetailedIndividualInfo>();
            foreach (var item in exoneraciones)
            {
                // Transacciones is used as the key of a CCTExoneracionesTransXCursos row. When no
                // such row exists, operaciones is null and the detail below stays null too.
                // Otherwise semicolons become spaced commas, so A;B reads A , B.
                var operaciones = context.CCTExoneracionesTransXCursos.Find(item.Transacciones)?.Transacciones;
                response.Add(new DetailedIndividualList.DetailedIndividualInfo
                {
                    IdControl = item.Idcontrol,
                    CursoId = item.CATEdiciones.CATCursosId,
                    NombreCurso = item.CATEdiciones.CATCursos.Nombre,
                    Alumno = nombres.getFullName(item.UserAlumnoId),
                    AppUserIdAlumno = item.UserAlumnoId,
                    Operaciones = operaciones,
                    OperacionesDetalle = operaciones?.Replace(";", " , "),
                    AppUserIdSolicitadoPor = item.solicitado_por,
                    SolicitadoPor = nombres.getFullName(item.solicitado_por),
                    AppUserIdAprobadoPor = item.aprobado_por,
                    AprobadoPor = nombres.getFullName(item.aprobado_por),
                    fecha_de_solicitud = item.fecha_de_solicitud,
                    fecha_de_aprobacion = item.fecha_de_aprobacion,
                    Estado = item.Estado,
                    TipoEstado = TranslateEstado.Exoneracion(item.Estado),
                    Comentario = item.Comentario,
                    razon_de_solicitud = item.razon_de_solicitud,
                    porcentaje_de_solicitud = item.porcentaje_de_solicitud
                });
            }
            return response;
        }
    }
}
