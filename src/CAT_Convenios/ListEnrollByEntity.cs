using Application.Core;
using Application.DTOs;
using MediatR;
using Persistence;
using Domain;

namespace Application.CAT_Convenios
{
    public class ListEnrollByEntity
    {
        public class Query : IRequest<Result<PaginationDto<NotasEstudiante>>>
        {
            public int Id { get; set; }
            public int Page { get; set; } = 1;
            public int Size { get; set; } = 15;
        }

        public class Handler : IRequestHandler<Query, Result<PaginationDto<NotasEstudiante>>>
        {
            private readonly DataContext _context;

            public Handler(DataContext context)
            {
                _context = context;
            }
        }
    }
}
