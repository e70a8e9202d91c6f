/*
 * Records a new exemption request on behalf of the logged-in user, after rejecting requests that
 * duplicate an existing one. The handler resolves the user from the username given by
 * IUserAccessor, overwrites the DTO's workflow fields with fresh request values, and runs two
 * duplicate lookups on the same key fields before it builds and saves a new
 * Domain.CCTExoneraciones entity. Each rejection is returned as a failed Result rather than
 * thrown.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.DTOs;
using Application.Interfaces;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CCTExoneracion
{
    public class Create
    {
        public Create()
        {
        }

        /// <summary>
        /// Only the DTO's transaction, reason, percentage, student and edition values are kept; the
        /// handler replaces the requester, approver, dates, comment and state.
        /// </summary>
        public class Command : IRequest<Result<Unit>>
        {
            public CCTExoneracionesDto CCTExoneraciones { get; set; }
        }

        public class Handler : IRequestHandler<Command, Result<Unit>>
        {
            private readonly DataContext _context;
            private readonly IUserAccessor _userAccessor;
            public Handler(DataContext context, IUserAccessor userAccessor)
            {
                _userAccessor = userAccessor;

                _context = context;
            }

            public async Task<Result<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                var FechaActual = DateTime.Now;
                // The username is looked up for each request, so a missing or stale session ends
                // as a failure result before anything is read or written.
                var user = await _context.Users.FirstOrDefaultAsync(x => x.UserName == _userAccessor.GetUsername());

                if (user == null)
                {
                    return Result<Unit>.Failure("Para poder realizar esta accion debe de tener una sesion activa");
                }

                // These assignments run before the duplicate checks, which match on
                // solicitado_por, so both checks only find requests made by this same user.
                request.CCTExoneraciones.solicitado_por = user.Id;
                request.CCTExoneraciones.aprobado_por = null;
                request.CCTExoneraciones.fecha_de_solicitud = FechaActual;
                request.CCTExoneraciones.fecha_de_aprobacion = null;
                request.CCTExoneraciones.Comentario = null;
                // State 0 is what the pending check below looks for, so every new request starts
                // out counting as pending.
                request.CCTExoneraciones.Estado = 0;

                // A match needs the same requester, student, transaction and percentage; for
                // example a pending 50% request blocks a second 50% one, but a 25% request for the
                // same student and transaction passes.
                var ExistePendiente = _context.CCTExoneraciones.Where(x => x.solicitado_por == request.CCTExoneraciones.solicitado_por)
                    .Where(x => x.UserAlumnoId == request.CCTExoneraciones.UserAlumnoId)
                    .Where(x => x.Transacciones == request.CCTExoneraciones.Transacciones)
                    .Where(x => x.porcentaje_de_solicitud == request.CCTExoneraciones.porcentaje_de_solicitud)
                    .Where(x => x.Estado == 0).FirstOrDefault();

                if (ExistePendiente != null )
                {
                    return Result<Unit>.Failure("No se puede realizar la solicitud de exoneracion por que hay una pendiente de aprobacion");
                }

                // This runs after the pending lookup, so a zero or negative percentage is rejected
                // even when no duplicate exists, though only after one query has run.
                if (request.CCTExoneraciones.porcentaje_de_solicitud <= 0)
                {
                    return Result<Unit>.Failure("El valor del la solicitud debe de ser mayor que cero");
                }

                // Same key fields as the pending check, but for records in state 1, so one such
                // record per requester, student, transaction and percentage blocks any new
                // request.
                var existingValidar = _context.CCTExoneraciones.Where(x => x.Estado == 1).Where(x => x.solicitado_por == request.CCTExoneraciones.solicitado_por)
                    .Where(x => x.UserAlumnoId == request.CCTExoneraciones.UserAlumnoId)
                    .Where(x => x.Transacciones == request.CCTExoneraciones.Transacciones)
                    .Where(x => x.porcentaje_de_solicitud == request.CCTExoneraciones.porcentaje_de_solicitud).FirstOrDefault();
                if (existingValidar != null)
                {
                    return Result<Unit>.Failure("Ya existe un registro para esta solicitud");
                }


                var nuevaExoneracion = new Domain.CCTExoneraciones
                {
                    Transacciones = request.CCTExoneraciones.Transacciones,
                    solicitado_por = request.CCTExoneraciones.solicitado_por,
                    aprobado_por = request.CCTExoneraciones.aprobado_por,
                    fecha_de_solicitud = request.CCTExoneraciones.fecha_de_solicitud,
                    fecha_de_aprobacion = request.CCTExoneraciones.fecha_de_aprobacion,
                    Estado = request.CCTExoneraciones.Estado,
                    Comentario = request.CCTExoneraciones.Comentario,
                    razon_de_solicitud = request.CCTExoneraciones.razon_de_solicitud,
                    porcentaje_de_solicitud = request.CCTExoneraciones.porcentaje_de_solicitud,
                    UserAlumnoId = request.CCTExoneraciones.UserAlumnoId,
                    CATEdicionesId = request.CCTExoneraciones.CATEdicionesId
                };

                _context.CCTExoneraciones.Add(nuevaExoneracion);
                // SaveChangesAsync returns the number of rows written; zero means the insert did
                // not persist.
                var resultado = await _context.SaveChangesAsync() > 0;
                if (!resultado)
                {
                    return Result<Unit>.Failure("Error al crear datos del tipo de cuenta");
                }

                return Result<Unit>.Success(Unit.Value);
            }
        }
    }
}
