using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.SetQuery;
using Application.TranslateHelpers;
using Microsoft.EntityFrameworkCore;

namespace Application.CCTExoneracion
{
    public partial class DetailedExemption
    {
        public partial class Handler
        {
            public async Task<Result<List<ResponseExemption>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // Loads each edition's course so its name can be read; the response keeps
                // Idcontrol order.
                var exoneraciones = await _context.CCTExoneraciones.Include(x => x.CATEdiciones.CATCursos)
                    .OrderBy(x => x.Idcontrol).ToListAsync(cancellationToken);
                var querys = new SetQuerys(_context);

                var response = new List<ResponseExemption>();
                // FindAsync returns an already-tracked entity without querying again, so repeated
                // ids cost one lookup each.
                foreach (var item in exoneraciones)
                {
                    // A missing student leaves DPI null instead of failing the report.
                    var alumno = await _context.SGPersona.FindAsync(item.UserAlumnoId);
                    // Transacciones is used as the Id of CCTExoneracionesTransXCursos; a missing
                    // row leaves TipodeTransaccion null.
                    var transacciones = await _context.CCTExoneracionesTransXCursos.FindAsync(item.Transacciones);
                    response.Add(new ResponseExemption
                    {
                        Idcontrol = item.Idcontrol,
                        CATCurso = item.CATEdiciones.CATCursos.Nombre,
                        Alumno = querys.getFullName(item.UserAlumnoId),
                        DPI = alumno?.DPI,
                        TipodeTransaccion = transacciones?.Transacciones,
                        solicitado_por = item.solicitado_por,
                        nombreCompletoSolicitadoPor = querys.getFullName(item.solicitado_por),
                        aprobado_por = item.aprobado_por,
                        nombreCompletoAprobadopor = querys.getFullName(item.aprobado_por),
                        fecha_de_solicitud = item.fecha_de_solicitud,
                        fecha_de_aprobacion = item.fecha_de_aprobacion,
                        Estado = TranslateEstado.Exoneracion(item.Estado),
                        Comentario = item.Comentario,
                        razon_de_solicitud = item.razon_de_solicitud,
                        porcentaje_de_solicitud = item.porcentaje_de_solicitud
                    });
                }

                return Result<List<ResponseExemption>>.Success(response);
            }
        }
    }
}
