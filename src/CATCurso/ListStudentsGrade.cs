/*
 * Returns the VStudentsGrades rows of one course, filtered by CourseId in the database.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.Interfaces;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CATCurso
{

    public class ListStudentsGrade
    {
        public class Query : IRequest<Result<List<VStudentsGrade>>>
        {
            /// <summary>
            /// Matched against VStudentsGrades.CourseId, the same key the PDF grade report filters
            /// on.
            /// </summary>
            public int CourseId { get; set; }
        }
        public class Handler : IRequestHandler<Query, Result<List<VStudentsGrade>>>
        {
            private readonly DataContext _context;
            private readonly IUserAccessor _userAccessor;
            public Handler(DataContext context, IUserAccessor userAccessor)
            {
                _context = context;
                _userAccessor = userAccessor;
            }

            public async Task<Result<List<VStudentsGrade>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // A course with no rows gives an empty list, still wrapped in Success rather than
                // Failure, so callers must check the count themselves.
                return Result<List<VStudentsGrade>>.Success(await _context.VStudentsGrades.Where(x => x.CourseId == request.CourseId).ToListAsync());
            }
        }
    }
}
