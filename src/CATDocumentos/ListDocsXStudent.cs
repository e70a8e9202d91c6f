/*
 * Lists the documents recorded for the signed-in user, each with its edition code, course name and
 * document URL. The handler first checks for an active session through SetOperaciones. It then
 * loads that user's CATDocumentosXEstudiantes rows together with their edition and course, and
 * flattens each row into a DocsXStudentsJson.
 */
using Application.Core;
using Application.Interfaces;
using Application.Operaciones;
using Application.Toolbox;
using AutoMapper;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Domain;

namespace Application.CATDocumentos
{
    public class ListDocsXStudent
    {
        public ListDocsXStudent()
        {
        }
        public class Query : IRequest<Result<List<DocsXStudentsJson>>>
        {
        }

        public class Handler : IRequestHandler<Query, Result<List<DocsXStudentsJson>>>
        {
            private readonly DataContext _context;
            private readonly IUserAccessor _userAccessor;
            private readonly IMapper _mapper;
            public Handler(DataContext context, IUserAccessor userAccessor, IMapper mapper)
            {
                _context = context;
                _userAccessor = userAccessor;
                _mapper = mapper;
            }

            public async Task<Result<List<DocsXStudentsJson>>> Handle(Query request, CancellationToken cancellationToken)
            {
                SetOperaciones op = new SetOperaciones(_context, _userAccessor);
                List<DocsXStudentsJson> response = new List<DocsXStudentsJson>();
                // A null session ends the request with a failure before any document query runs.
                if (op.userHasActiveSession() == null)
                {
                    return Result<List<DocsXStudentsJson>>.Failure("Debe de tener una sesion activa para realizar esta accion");
                }
                // The user is matched by comparing the session's Id with AppUserId. Both Include
                // calls are needed because the loop reads the edition's CodigoCuenta and the
                // course's Nombre through these navigations.
                var docsXStudents = await _context.CATDocumentosXEstudiantes.Where(x => x.AppUserId == op.userHasActiveSession().Id)
                .Include(x => x.CATEdiciones).Include(x => x.CATEdiciones.CATCursos).ToListAsync();
                foreach (var doc in docsXStudents)
                {
                    // Each row becomes one entry, in query order. Only the id, edition code,
                    // course name and document URL are carried over.
                    response.Add(new DocsXStudentsJson
                    {
                        Id = doc.Id,
                        CodigoEdicion = doc.CATEdiciones.CodigoCuenta,
                        Curso = doc.CATEdiciones.CATCursos.Nombre,
                        urlDoc = doc.UrlDoc
                    });
                }

                // A user with no documents gets success with an empty list.
                return Result<List<DocsXStudentsJson>>.Success(response);
            }
        }
    }
}
