/*
 * Approves an exoneration record found by its Idcontrol value, stamping the approving user, the
 * local approval time and the request's comment. A record whose Estado is 1 (approved) or -1
 * (rejected) is refused, and a record in any other state is approved.
 */
using Application.Core;
using Application.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Application.CATExoneraciones
{
    public class Approve
    {
        public class Command : IRequest<Result<Unit>>
        {
            public int Id{ get; set; }

            public string Comment{ get; set; }
        }

        public class Handler : IRequestHandler<Command, Result<Unit>>
        {
            private readonly DataContext _context;
            private readonly IUserAccessor _userAccessor;

            public Handler(DataContext context, IUserAccessor userAccessor)
            {
                _context = context;
                _userAccessor = userAccessor;
            }

            public async Task<Result<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                 var fechaAprobacion = DateTime.Now;

                // Both lookups run synchronously and before any null check, without the
                // cancellation token.
                var user = _context.Users.FirstOrDefault(x => x.UserName == _userAccessor.GetUsername());

                var Exon = _context.CCTExoneraciones.Where(x => x.Idcontrol == request.Id).FirstOrDefault();

                //VERIFICAR QUE NO ESTE RECHAZADO 
                if(user == null) return Result<Unit>.Failure("Debe de tener una sesion activa para realizar esta accion");
                if(Exon == null) return Result<Unit>.Failure("No se encontro exoneracion");
                // The checks run in order: user, record, approved, rejected. For example, a record
                // with Estado 0 passes all four and becomes 1.
                if(Exon.Estado == 1) return Result<Unit>.Failure("La exoneracion ya se encuentra aprobada");
                if(Exon.Estado == -1) return Result<Unit>.Failure("La exoneracion no puede ser aprobada por que ha sido rechazada");

                Exon.Estado = 1; 
                Exon.aprobado_por = user.Id; 
                Exon.fecha_de_aprobacion = fechaAprobacion; 
                Exon.Comentario = request.Comment;

                // The save's row count is not checked, so success is returned whenever no
                // exception occurs.
                await _context.SaveChangesAsync();

                return Result<Unit>.Success(Unit.Value); 

            }
        }

    }
}
