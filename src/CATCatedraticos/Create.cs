/*
 * Records a teacher assignment as a CATCatedraticos row that links the edition id given in
 * CATCursoId with the person id in SGPersonaId. The handler first looks for a row with the same
 * pair. If one exists, it returns a Failure and writes nothing. Otherwise it adds the row, saves
 * it and returns Success carrying Unit.Value.
 */
using System.Threading.Tasks;
using System.Threading;
using System;
using MediatR;
using Persistence;
using Domain;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using Application.DTOs;
using Application.Core;
using AutoMapper;

namespace Application.CATCatedraticos
{
    public class Create
    {
        public class Command : IRequest<Result<Unit>>
        {
            /// <summary>
            /// This value is written to CATEdicionesId of the new row, and the duplicate lookup
            /// compares against that same column.
            /// </summary>
            public int CATCursoId { get; set; }
            public string SGPersonaId { get; set; }
        }
        public class Handler : IRequestHandler<Command, Result<Unit>>
        {
            private readonly DataContext _context;
            public Handler(DataContext context)
            {
                _context = context;
            }

            public async Task<Result<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                var checkTeacher = await _context.CATCatedraticos.Where(x => x.CATEdicionesId == request.CATCursoId)
                .Where(x => x.SGPersonaId == request.SGPersonaId).FirstOrDefaultAsync();
                if (checkTeacher != null)
                {
                    return Result<Unit>.Failure("Ya existe un registro con estos datos");
                }

                _context.CATCatedraticos.Add(new Domain.CATCatedraticos
                {
                    CATEdicionesId = request.CATCursoId,
                    SGPersonaId = request.SGPersonaId
                });

                await _context.SaveChangesAsync();
                return Result<Unit>.Success(Unit.Value);
            }
        }
    }
}
