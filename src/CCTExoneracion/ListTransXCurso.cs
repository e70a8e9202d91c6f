/*
 * Returns the transaction groups configured for one course. The handler loads the
 * CCTExoneracionesTransXCursos rows whose CATCursosId equals the requested CourseId. It then
 * builds one ResponseTransXCurso per row, holding its Id and a display form of its transaction
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.DTOs;
using Application.Interfaces;
using AutoMapper;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CCTExoneracion
{
    public class ListTransXCurso
    {
        public ListTransXCurso()
        {
        }

        public class ResponseTransXCurso
        {
            public int Id { get; set; }
            public string Transacciones { get; set; }
        }

        public class Query : IRequest<Result<List<ResponseTransXCurso>>>
        {
            public int CourseId { get; set; }
        }

        public class Handler : IRequestHandler<Query, Result<List<ResponseTransXCurso>>>
        {
            private readonly DataContext _context;
            

            public Handler(DataContext context)
            {
                _context = context;
            }

            public async Task<Result<List<ResponseTransXCurso>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // The filtering runs in the database; a course with no rows gives an empty
                // successful list.
                var result = await _context.CCTExoneracionesTransXCursos.Where(x => x.CATCursosId == request.CourseId).ToListAsync();

                var response = new List<ResponseTransXCurso>();

                foreach (var item in result)
                {
                    // Semicolons become comma separators with spaces, so "A;B;C" is returned as "A
                    // , B , C".
                    response.Add(new ResponseTransXCurso { Id = item.Id , 
                                                           Transacciones = item.Transacciones.Replace(";", " , ") });
                } 

                return Result<List<ResponseTransXCurso>>.Success(response);
            }
        }

    }
}
