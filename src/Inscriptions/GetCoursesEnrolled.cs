/*
 * Returns the courses linked to the current user's inscriptions as a MediatR request with no
 * input. The user comes from SetOperaciones.userHasActiveSession, every CATInscripciones row of
 * that user is loaded whatever its Estado, and for each one the edition and then its course are
 * read. The courses are returned sorted by Id, or a failure when the user has no inscriptions.
 */
using Application.Core;
using Application.Interfaces;
using AutoMapper;
using Domain;
using MailKit.Search;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Operaciones;
using System;

namespace Application.Inscriptions
{
    public class GetCoursesEnrolled
    {
        public class Command : IRequest<Result<List<CATCursos>>>
        {

        }

        public class Handler : IRequestHandler<Command, Result<List<CATCursos>>>
        {
            private readonly DataContext _context;
            private readonly IUserAccessor _userAccessor;
            private readonly IMapper _mapper;

            public Handler(IUserAccessor userAccessor, DataContext context, IMapper mapper)
            {
                _userAccessor = userAccessor;
                _context = context;
                _mapper = mapper;
            }

            public async Task<Result<List<CATCursos>>> Handle(Command request, CancellationToken cancellationToken)
            {
                //obtener usuario actual
                var operaciones = new SetOperaciones(_context, _userAccessor);
                //obtener inscripciones donde el estudiante este inscrito
                var checkInscription = await _context.CATInscripciones.Where(x => x.AppUserId == (operaciones.userHasActiveSession() != null ? operaciones.userHasActiveSession().Id : "null")).ToListAsync();
                //lista a regresar
                List<CATCursos> courses = new List<CATCursos>();
                CATCursos model = new CATCursos();
                CATEdiciones editions = new CATEdiciones();

                // With no active session the filter compares AppUserId with the literal text
                // "null", so normally no rows match and this failure is returned.
                if (checkInscription.Count() == 0)
                {
                    return Result<List<CATCursos>>.Failure("No se encontrar cursos en donde el estudiante este inscrito");
                }

                foreach (var item in checkInscription)
                {
                    // Two queries run per inscription, and a course appears once per inscription,
                    // so two editions of one course add it twice.
                    editions = await _context.CATEdiciones.Where(x => x.Id == item.CATEdicionesId).FirstOrDefaultAsync();
                    model = await _context.CATCursos.Where(x => x.Id == editions.CATCursosId).FirstOrDefaultAsync();
                    courses.Add(model);
                }
                
                // Sorting by course Id places any repeated course entries next to each other.
                courses = courses.OrderBy(x => x.Id).ToList();
                return Result<List<CATCursos>>.Success(courses);
            }
        }
    }
}
