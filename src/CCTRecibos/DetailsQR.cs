/*
 * Builds a flattened detail view of one receipt. The handler loads the receipt, then the
 * enrollment whose edition uses the receipt's account code and whose user is the receipt's client,
 * then the person record for that user. It combines course, edition, student and amount into a
 * CCTDetailedReciboDto. Each missing step returns its own Failure message.
 */
using Domain;
using MediatR;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Persistence;
using Application.Core;
using Application.DTOs;

namespace Application.CCTRecibos
{
        public class DetailsQR
        {
            public DetailsQR()
            {
            }

            public class Query : IRequest<Result<CCTDetailedReciboDto>> { public int id { get; set; }


               
            }

            public class Handler : IRequestHandler<Query, Result<CCTDetailedReciboDto>>
            {
                private readonly DataContext _context;
                public Handler(DataContext context)
                {            
                    _context = context;
                }
                public async Task<Result<CCTDetailedReciboDto>> Handle(Query request, CancellationToken cancellationToken)
                {
                    var recibo = await _context.CCTRecibo.Where(x => x.Id_Recibo == request.id).FirstOrDefaultAsync();


                    if (recibo == null) return Result<CCTDetailedReciboDto>.Failure("Recibo no encontrado");

                    // The link from receipt to course is indirect: the edition's CodigoCuenta must
                    // equal the receipt's Cuenta. The Include calls load the course and user used
                    // below. If several enrollments match, the first returned is used.
                    var inscripcion = await _context.CATInscripciones.Where(x => x.CATEdiciones.CodigoCuenta == recibo.Cuenta).Where(x => x.AppUserId == recibo.IdCliente).Include(x => x.CATEdiciones.CATCursos).Include(x => x.AppUser).FirstOrDefaultAsync();

                    if (inscripcion == null) return Result<CCTDetailedReciboDto>.Failure("No se encontro informacion para ser mostrada");

                    var persona = await _context.SGPersona.Where(x => x.AppUserId == inscripcion.AppUserId).FirstOrDefaultAsync();

                    if (persona == null)return Result<CCTDetailedReciboDto>.Failure("Informacion de estudiante no encontrada");


                // The issue date is written month first with a four-digit year; Id_Recibo fills
                // both Id and numeroRecibo.
                return Result<CCTDetailedReciboDto>.Success(new CCTDetailedReciboDto
                {
                    Id = recibo.Id_Recibo,
                    CodigoCurso = inscripcion.CATEdiciones.CATCursos.CodigoCurso, 
                    NombreCurso = inscripcion.CATEdiciones.CATCursos.Nombre, 
                    Alumno = string.Format("{0} {1}", persona.Nombres, persona.Apellidos), 
                    EmisionRecibo = recibo.FechaEmision.ToString("MM/dd/yyyy"), 
                    NumeroEdicion = inscripcion.CATEdiciones.NumeroEdicion.ToString(), 
                    Monto = recibo.Monto,
                    numeroRecibo = recibo.Id_Recibo
                });
                }
            }


        }
}
