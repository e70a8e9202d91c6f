/*
 * Inserts a course built from the request's Id, code, name, modality and contact, and returns the
 * stored row. Every other course field keeps its default value.
 */
using Application.Core;
using Application.Interfaces;
using AutoMapper;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Application.CATCurso
{
    public class CreateCourse
    {
        public class Command : IRequest<Result<CATCursos>>
        {
            public DTOs.CursosDto CATCursos { get; set; }
        }

        public class Handler : IRequestHandler<Command, Result<CATCursos>>
        {
            private readonly DataContext _context;
            private readonly IUserAccessor _userAccessor;
               
            public Handler(DataContext context, IUserAccessor userAccessor)
            {
                _context = context;
                _userAccessor = userAccessor;
            }

            public async Task<Result<CATCursos>> Handle(Command request, CancellationToken cancellationToken)
            {
                var user = await _context.Users.FirstOrDefaultAsync(x => x.UserName == _userAccessor.GetUsername());
                CATCursos catCursos = new CATCursos
                {
                    Id =  request.CATCursos.Id,
                    CodigoCurso = request.CATCursos.CodigoCurso,
                    Nombre = request.CATCursos.Nombre,
                    Modalidad = request.CATCursos.Modalidad,
                    Contacto = request.CATCursos.Contacto,
                };

                _context.CATCursos.Add(catCursos);
                // SaveChangesAsync returns the number of rows written. A result of zero is
                // reported as a failure, and no read-back happens in that case.
                var resultado = await _context.SaveChangesAsync() > 0;
                if (!resultado) return Result<CATCursos>.Failure("Error al crear El curso");

                // The course returned is the row just added, found by the Id its save gave it.
                var cursos = await _context.CATCursos.FirstOrDefaultAsync(x => x.Id == catCursos.Id);
                return Result<CATCursos>.Success(cursos);
            }
        }
    }
}
