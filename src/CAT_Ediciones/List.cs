/*
 * Lists a course's editions as Response rows holding the Id, the account code and a text date
 * range. The course is matched on CATCursosId using the query's CodigoCurso value. A course with
 * no editions gives a failure rather than an empty list.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;

namespace Application.CAT_Ediciones
{
    public class List
    {
        public class Query : IRequest<Result<List<Response>>>
        {
            public int CodigoCurso { get; set; }
        }

        public class Handler : IRequestHandler<Query, Result<List<Response>>>
        {
            private readonly DataContext _context;
            public Handler(DataContext context)
            {
                _context = context;
            }

            public async Task<Result<List<Response>>> Handle(Query request, CancellationToken cancellationToken)
            {
                var response = new List<Response>(); 

                //Obtener si tiene fecha asignadas
                var ediciones = await _context.CATEdiciones.Where(x=>x.CATCursosId == request.CodigoCurso).ToListAsync(); 

                if(ediciones.Count() == 0) return Result<List<Response>>.Failure("No se encontro el curso con ediciones"); 

                foreach(var edic in ediciones){
                    // Fechas joins each date's default ToString text, so it reads "Del <start> al
                    // <end>" in the current culture's format.
                    response.Add(new Response(){
                        Id = edic.Id, 
                        Codigo = edic.CodigoCuenta,
                        Fechas = "Del " + edic.FechaDeInicioDuracion.ToString() + " al " + edic.FechaDeFinalizacionDuracion.ToString()
                    }); 
                }

                return Result<List<Response>>.Success(response); 
            }
        }

    }
}
