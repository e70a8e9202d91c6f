/*
 * Records the approval or rejection of a pending exoneration. The handler resolves the signed-in
 * user, rejects a status of 0, and stamps the user id and the current time as approver and
 * approval date. It then loads the stored row and refuses to change it if its status is already
 * nonzero. Only then are the decision fields copied onto the tracked entity and saved, so each
 * exoneration can be decided once.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.DTOs;
using Application.Interfaces;
using AutoMapper;
using Domain;
using MediatR;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CCTExoneracion
{
    public class Edit
    {
        public Edit()
        {
        }

        public class Command : IRequest<Result<Unit>>
        {

            public CCTExoneracionesDto CCTExoneraciones { get; set; }
        }


        public class Handler : IRequestHandler<Command, Result<Unit>>
        {
            private readonly DataContext _context;
            private readonly IUserAccessor _userAccessor;
            private readonly IMapper _mapper;

            public Handler(DataContext context, IMapper mapper, IUserAccessor userAccessor)
            {
                _mapper = mapper;
                _context = context;
                _userAccessor = userAccessor;
            }

                    public async Task<Result<Unit>> Handle(Command request, CancellationToken cancellationToken)
                    {
                        // The user is found by the username from IUserAccessor; without a match
                        // the request fails before the exoneration is read or written.
                        var AppUser = await _context.Users.FirstOrDefaultAsync(x => x.UserName == _userAccessor.GetUsername());
                        DateTime theDate = DateTime.Now;

                if (AppUser is null)
                        {
                            return
                                Result<Unit>.Failure("Para realizar esta accion debe de tener usa sesion activa");
                        }

                  // Status 0 is the pending state, so a decision must carry another value.
                  if (request.CCTExoneraciones.Estado == 0)
                {
                    return Result<Unit>.Failure("No se le puede asignar un estado pendiente a una exoneracion");
                }


                // The approver and the date are set on the DTO on the server side, overriding
                // whatever the client sent.
                request.CCTExoneraciones.aprobado_por = AppUser.Id;
                request.CCTExoneraciones.fecha_de_aprobacion = theDate;

                var exonerationResult = await _context.CCTExoneraciones.FindAsync(request.CCTExoneraciones.Idcontrol);
                // A second lookup for the same Idcontrol that matches only when the stored status
                // is not 0: stored 0 with a requested 1 proceeds, while stored 2 stops with a
                // failure.
                var ExonerationValidation = await _context.CCTExoneraciones
                                                .Where(x => x.Idcontrol == request.CCTExoneraciones.Idcontrol)
                                                .Where(x => x.Estado != 0)
                                                .FirstOrDefaultAsync();


                // An unknown Idcontrol returns null rather than a failure Result.
                if (exonerationResult == null) return null;

                if (ExonerationValidation != null) {

                    return Result<Unit>.Failure("La exoneracion ya paso por el proceso de aprobacion/rechazo ");
                    }

                // Only these five fields change; the other columns of the stored exoneration keep
                // their values.
                exonerationResult.aprobado_por = request.CCTExoneraciones.aprobado_por;
                exonerationResult.fecha_de_aprobacion = request.CCTExoneraciones.fecha_de_aprobacion;
                exonerationResult.Estado = request.CCTExoneraciones.Estado;
                exonerationResult.Comentario = request.CCTExoneraciones.Comentario;
                exonerationResult.porcentaje_de_solicitud = request.CCTExoneraciones.porcentaje_de_solicitud;



                 var result = await _context.SaveChangesAsync() > 0;

                if (!result) return Result<Unit>.Failure("Error al actualizar datos del tipo de cuenta");

                return Result<Unit>.Success(Unit.Value);
            }






        }


    }
}
