/*
 * Builds a detailed view of every payment plan in an edition. It loads the edition's plans and
 * handles each one in turn. For each plan it loads the plan's edition with its course and runs the
 * SetQuerys detail query again. It then merges the entity fields with course and edition names and
 * with text taken from that query's rows, matched by plan Id or by transaction code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.SetQuery;
using AutoMapper;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.VisualBasic;
using Persistence;

namespace Application.CCTPlanCuota
{
    public class Details
    {
        public class Query : IRequest<Result<List<DetaildDues>>>
        {
            public int CATCursoId { get; set; }
            public int CATEdicionId { get; set; }
            
        }
        public class Handler : IRequestHandler<Query, Result<List<DetaildDues>>>
        {
            
            private readonly DataContext _content;
            private readonly IMapper _mapper;


           
            public Handler(DataContext content, IMapper mapper)
            {
                _mapper = mapper;
                _content = content;

            }
            public async Task<Result<List<DetaildDues>>> Handle(Query request, CancellationToken cancellationToken)
            {
                List<DetaildDues> response = new List<DetaildDues>();
                var dbQuery = new SetQuerys(_content);
                
                // Plans are filtered by edition only; an edition without plans yields an empty,
                // successful list.
                var CCTPlans = await _content.CCTPlanCuotas
                .Where(x => x.CATEdicionesId ==request.CATEdicionId)
                .ToListAsync();

                    foreach (var item in CCTPlans)
                    {
                        // FirstAsync throws if the edition row is missing. Include loads CATCursos
                        // so that its Nombre is available below.
                        var curso = await  _content.CATEdiciones.Where(x => x.Id == item.CATEdicionesId)
                        .Include(x=>x.CATCursos).FirstAsync();
                        // The whole detail list is fetched again for every plan and then searched
                        // in memory below.
                        var cursoass =await dbQuery.GetCCTDetilDues();
                        
                        response.Add( new DetaildDues{
                            Id =item.Id,
                            Curso =curso.CATCursos.Nombre,
                            Edicion=curso.NombreEdicion,
                            Monto=item.Monto,
                            Transaccion = cursoass.Where(x => x.codigoTransaccion == item.CodigoTipoTransaccion).Select(x=> x.Transaccion).First(),
                            Cuenta=curso.CodigoCuenta,
                            Fecha=item.FechaCobroProgramado,
                            AplicaInscripcion = cursoass.Where(x => x.Id == item.Id).Select(x=> x.AplicaInscripcion).First(),
                            ProcesoCargoAplicado = cursoass.Where(x=>x.Id == item.Id).Select(x=> x.ProcesoCargoAplicado).First(),
                            FechaRegistro =item.FechaRegistro,
                            UsuarioRegistra = cursoass.Where(x=>x.Id == item.Id).Select(x=> x.nombreCompletoUsuarioRegistra).First(),  
                        });
                    }

                    return Result<List<DetaildDues>>.Success(response);
            }
        }
        /// <summary>
        /// Same fields as DetailDuesList.DetaildDues, without codigoTransaccion and the full-name
        /// field.
        /// </summary>
        public  class DetaildDues
        {  
            
            public int Id { get; set; }
            public string Curso { get; set; }
            public string Edicion { get; set; }
            public decimal Monto { get; set; }
            public string Cuenta { get; set; }
            public string Transaccion { get; set; }
            public DateTime? Fecha { get; set; }
            public string AplicaInscripcion { get; set; }
            public string ProcesoCargoAplicado { get; set; }
            public DateTime FechaRegistro { get; set; }
            public string UsuarioRegistra { get; set; }
            
        }
    }
}
