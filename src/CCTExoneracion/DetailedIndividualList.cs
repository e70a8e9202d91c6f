/*
 * Returns the detailed exoneration records for one id as a flat list of DetailedIndividualInfo.
 * The handler asks SetQuerys.ListExoneradosIndividualDetallada for the rows using the shared
 * DataContext. It then copies each row field by field into a new DetailedIndividualInfo, keeping
 * the order in which the rows arrive. No filtering, sorting or lookup happens here; whatever that
 * query returns is passed straight through inside a successful Result.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.DTOs;
using Application.Interfaces;
using Application.SetQuery;
using Application.Toolbox;
using Application.TranslateHelpers;
using AutoMapper;
using Domain;
using MediatR;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Persistence;

namespace Application.CCTExoneracion
{
    public class DetailedIndividualList
    {
        public DetailedIndividualList()
        {
        }
        //Generador de lista detallada de exoneraciones por transaccion 
        public class DetailedIndividualInfo
        {
            public int IdControl { get; set; }
            public int CursoId { get; set; }
            public string NombreCurso { get; set; }
            /// <summary>
            /// People are carried in pairs, an AppUserId beside a display value, for the student,
            /// the requester and the approver.
            /// </summary>
            public string Alumno { get; set; }
            public string AppUserIdAlumno { get; set; }
            public string Operaciones { get; set; }
            public string OperacionesDetalle { get; set; }
            public string AppUserIdSolicitadoPor { get; set; }
            public string SolicitadoPor { get; set; }
            public string AppUserIdAprobadoPor { get; set; }
            public string AprobadoPor { get; set; }
            public DateTime fecha_de_solicitud { get; set; }
            /// <summary>
            /// Nullable, so a row with no approval date yet comes through as null; the Edit handler
            /// is the step that stamps this date.
            /// </summary>
            public DateTime? fecha_de_aprobacion { get; set; }
            /// <summary>
            /// Numeric status paired with the text in TipoEstado; the Edit handler treats 0 as
            /// pending and refuses to assign it.
            /// </summary>
            public int Estado { get; set; }
            public string TipoEstado { get; set; }
            public string Comentario { get; set; }
            public string razon_de_solicitud { get; set; }
            /// <summary>
            /// Copied unchanged from the source row; the Edit handler may overwrite it when the
            /// request is decided.
            /// </summary>
            public decimal porcentaje_de_solicitud { get; set; }

        }

        public class Query : IRequest<Result<List<DetailedIndividualInfo>>>
        {
            public int Id { get; set; }
        }


        public class Handler : IRequestHandler<Query, Result<List<DetailedIndividualInfo>>>
        {
            private readonly DataContext _context;

            public Handler(DataContext context)
            {
                _context = context;
            }

            public async Task<Result<List<DetailedIndividualInfo>>> Handle(Query request, CancellationToken cancellationToken)
            {
                //lista de exonerados  detallada
                var olist = new SetQuerys();
                var ToolboxHelper = new ToolBoxHelper();

                // The query takes the request Id and returns rows whose members line up one to one
                // with DetailedIndividualInfo.
                var ListadeInPersons = await olist.ListExoneradosIndividualDetallada(_context, request.Id);

                //convertir la lista de resultados a lista de tipo DetailedIndividualInfo
                var response = new List<DetailedIndividualInfo>();
                //mapeo de resultados
                foreach (var PersonaDetailedlist in ListadeInPersons)
                {
                    // A fresh object per row keeps the response independent of the source row
                    // type; a field added to DetailedIndividualInfo must also be copied here, or
                    // it stays at its default.
                    var DetailList = new DetailedIndividualInfo();

                    DetailList.IdControl = PersonaDetailedlist.IdControl;
                    DetailList.CursoId = PersonaDetailedlist.CursoId;
                    DetailList.NombreCurso = PersonaDetailedlist.NombreCurso;
                    DetailList.Alumno = PersonaDetailedlist.Alumno;
                    DetailList.AppUserIdAlumno = PersonaDetailedlist.AppUserIdAlumno;
                    DetailList.Operaciones = PersonaDetailedlist.Operaciones;
                    DetailList.OperacionesDetalle = PersonaDetailedlist.OperacionesDetalle;
                    DetailList.AppUserIdSolicitadoPor = PersonaDetailedlist.AppUserIdSolicitadoPor;
                    DetailList.SolicitadoPor = PersonaDetailedlist.SolicitadoPor;
                    DetailList.AppUserIdAprobadoPor = PersonaDetailedlist.AppUserIdAprobadoPor;
                    DetailList.AprobadoPor = PersonaDetailedlist.AprobadoPor;
                    DetailList.fecha_de_solicitud = PersonaDetailedlist.fecha_de_solicitud;
                    DetailList.fecha_de_aprobacion=PersonaDetailedlist.fecha_de_aprobacion;
                    DetailList.Estado = PersonaDetailedlist.Estado;
                    DetailList.TipoEstado = PersonaDetailedlist.TipoEstado;
                    DetailList.Comentario = PersonaDetailedlist.Comentario;
                    DetailList.razon_de_solicitud = PersonaDetailedlist.razon_de_solicitud;
                    DetailList.porcentaje_de_solicitud = PersonaDetailedlist.porcentaje_de_solicitud;

                    response.Add(DetailList);
                }


                // With no matching rows the list is empty and the call still succeeds.
                return Result<List<DetailedIndividualInfo>>.Success(response);


                }

        }
    }
}
