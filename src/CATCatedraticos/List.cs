/*
 * Returns one page of users who hold the role named "Catedratico", optionally narrowed to those
 * whose CUI contains the given text, and turns each into a list row that includes their course
 * names. The handler first looks up the role. It then builds a single query that is counted for
 * the total and paged for the records, so both numbers come from the same filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Domain;
using MediatR;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CATCatedraticos
{
    public class CATCatedraticosLst
    {
        public string Guid { get; set; }
        public string Curso { get; set; }
        public string FullName { get; set; }
        public string DPI { get; set; }
        public string Telephone { get; set; }
        public string Location { get; set; }
        public string URLImage { get; set; }
    }
    public class CATCatedraticosRes
    {
        public int RecordsTotal { get; set; }
        public List<CATCatedraticosLst> Records { get; set; }
    }
    public class List
    {
        public class Query : IRequest<Result<CATCatedraticosRes>>
        {
            public string CUI { get; set; }
            public int Page { get; set; } = 1;
            public int Size { get; set; } = 12;
        }

        public class Handler : IRequestHandler<Query, Result<CATCatedraticosRes>>
        {
            private readonly DataContext _context;
            public Handler(DataContext context)
            {
                _context = context;
            }

            public async Task<Result<CATCatedraticosRes>> Handle(Query request, CancellationToken cancellationToken)
            {
                // Without the role row there is no Id to filter on, so the handler fails early
                // instead of returning an empty list.
                var RoleProfessor = await _context.Roles.FirstOrDefaultAsync(e => e.Name == "Catedratico");
                if(RoleProfessor == null){
                    return Result<CATCatedraticosRes>.Failure("El rol no existe en la BD");
                }
                // Role membership is checked with a subquery on UserRoles, so the filter stays
                // inside the database query instead of loading user ids first.
                var q = from a in _context.Users
                        where _context.UserRoles.Where(x => x.RoleId == RoleProfessor.Id).Select(xx => xx.UserId).Contains(a.Id)
                        where string.IsNullOrEmpty(request.CUI) || a.CUI.Contains(request.CUI)
                        select new CATCatedraticosLst
                        {
                            // Curso joins with commas the names of the courses linked to the user
                            // through usersCourses; a user with courses A and B gets "A,B".
                            Guid = a.Id,
                            FullName = string.Format("{0} {1}", a.FirstName, a.LastName),
                            Curso = String.Join(",", _context.CATCursos.Where(x => _context.usersCourses.Where(u => u.UserId == a.Id).Select(u => u.CATCursosId).Contains(x.Id)).Select(x => x.Nombre)),
                            DPI = a.CUI,
                            Telephone = a.PhoneNumber,
                            Location = a.Location,
                            URLImage = a.Photo,
                        };
                // The count runs before Skip and Take, so RecordsTotal covers every match and not
                // just the current page.
                int total = await q.CountAsync();
                // Page is 1-based. Page 3 with Size 12 skips 24 rows and takes the next 12. Page
                // must be at least 1 for the offset to be non-negative.
                var records = await q.Skip((request.Page - 1) * request.Size)
                          .Take(request.Size).ToListAsync();
                var results = new CATCatedraticosRes { Records = records, RecordsTotal = total };

                return Result<CATCatedraticosRes>.Success(results);
            }
        }
    }
}
