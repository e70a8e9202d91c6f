/*
 * Answers a MediatR query for one agreement by id and returns a ConvenioDTO. The handler loads the
 * agreement with its entity and request, then runs separate queries for its quotation, dependency
 * and course name, and copies the fields into DTOs. Files linked to the same id are attached
 * whether or not the agreement exists. When no agreement matches, the result is still a success,
 * with only the files list filled in.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Persistence;
using Domain;
using AutoMapper;
using Application.Core;
using Application.DTOs;
using Microsoft.EntityFrameworkCore;
using System;
using Application.Utility;

namespace Application.CAT_Convenios
{
    public class GetConvenio
    {
        /// <summary>
        /// Id is the key used both to find the agreement and to match file records by RecordId.
        /// </summary>
        public class Query : IRequest<Result<ConvenioDTO>> { 
            public int Id { get; set; }
        }

        public class Handler : IRequestHandler<Query, Result<ConvenioDTO>>
        {
            private readonly DataContext _context;
            private readonly IMapper _mapper;
            public Handler(DataContext context, IMapper mapper)
            {
                _context = context;
                _mapper = mapper;
            }

            /// <summary>
            /// Queries run one after another on the shared DataContext, and the agreement must load
            /// first because later queries depend on its id and foreign keys.
            /// </summary>
            public async Task<Result<ConvenioDTO>> Handle(Query request, CancellationToken cancellationToken)
            {
                // MELRATRAEntidad and CATSolicitudConvenios are included so the mapping below can read
                // them without further queries.
                var response = await _context.CATConvenios
                    .Include(x=> x.MELRATRAEntidad)
                    .Include(x => x.CATSolicitudConvenios)
                    .Where(w => w.Id == request.Id)
                    .FirstOrDefaultAsync();

                // If the agreement is missing, this query is skipped. SingleOrDefaultAsync throws
                // if two or more quotations point to the same agreement.
                var cot = response == null ? null : await _context.Cotizaciones
                     .Where(w => w.Convenio == response.Id)
                     .SingleOrDefaultAsync();

               

                var res = new ConvenioDTO();
                if(response!=null)
                {
                    // A dependency id with no matching row gives null here rather than an error.
                    Domain.MELRATRADependencia dependencia = await _context.MELRATRADependencias
                    .Where(w => w.Id == response.MELRATRADependenciaId)
                    .SingleOrDefaultAsync();
                    var de = dependencia == null ? null : new MELRATRADependenciaDTO
                    {
                        Id = dependencia.Id,                                            
                        Dependencia = dependencia.Dependencia,                                            
                        MELRATRAEntidadIdEntidad = dependencia.MELRATRAEntidadIdEntidad
                    };

                    // Editions are joined to courses to reach the course name. No matching edition
                    // gives null, and more than one joined row makes SingleOrDefaultAsync throw.
                    var curso = await(from a in _context.CATEdiciones
                                      join b in _context.CATCursos
                                      on a.CATCursos.Id equals b.Id
                                      where a.Id == response.CATEdicionesId
                                      select new
                                      {
                                          Nombre = b.Nombre
                                      }).SingleOrDefaultAsync();

                    // The agreement's fields are copied one by one. SolicitudId falls back to 0
                    // when no request was loaded, and Curso falls back to an empty string when no
                    // course name was found.
                    res.Convenio = new CATConveniosDto
                    {
                        Id = response.Id,
                        Monto = response.Monto,
                        Fecha = response.Fecha,
                        Pagado = response.Pagado,
                        DocumentoContable = response.DocumentoContable,
                        CodigoInstitucional = response.CodigoInstitucional,
                        Descripcion = response.Descripcion,
                        MELRATRAEntidadIdEntidad = response.MELRATRAEntidadIdEntidad,
                        CATEdicionesId = response.CATEdicionesId,
                        Participantes = response.Participantes,
                        Descuento = response.Descuento,
                        MELRATRADependencia = response.MELRATRADependenciaId,
                        FechaInicio = response.FechaInicio,
                        FechaFinal = response.FechaFinal,
                        EstadoConvenio = response.EstadoConvenio,
                        PagoExoneracion = response.PagoExoneracion,
                        TipoConvenio = response.TipoConvenio,
                        SolicitudId = response.CATSolicitudConvenios?.Id ?? 0,
                        Curso = curso?.Nombre ?? ""
                    };

                    // Without a quotation, Cotizacion keeps its default value.
                    if (cot !=  null)
                    {
                        res.Cotizacion = new CATCotiDto
                        {
                            Convenio = cot.Convenio,
                            Id = cot.Id,
                            Nombre = cot.Nombre,
                            Notas = cot.Notas,
                            Dependencia = cot.Dependencia,
                            Saludo = cot.Saludo,
                            Correlativo = cot.Correlativo,
                            Destinatario = cot.Destinatario,
                            Descripcion = cot.Descripcion,
                            Puesto = cot.Puesto,
                            Archivo = cot.Archivo,
                            StartedAt = cot.StartedAt,
                            EndedAt = cot.EndedAt
                        };
                    }
                    
                }

                // Files are found through CATFiles rows whose RecordType is the literal
                // "CATConvenios" and whose RecordId equals the requested id. The blobs they point
                // to are returned, and an empty list means no attachments.
                var files = await (from a in _context.CATFiles
                                   join b in _context.FileStorageBlobs
                                   on a.FileStorageBlob equals b.Id
                                   where a.RecordType == "CATConvenios"
                                   && a.RecordId == request.Id
                                   select b).ToListAsync();

                res.files = files;
                // A missing agreement is never reported as a failure, so callers must check
                // Convenio on the returned DTO.
                return Result<ConvenioDTO>.Success(res);
            }
        }
    }
}
