/*
 * Declares a parameterless query whose handler returns a list of flattened exemption rows, pairing
 * each stored exemption with display text for the course, the student, the transaction type and
 * the requester and approver names. The handler keeps a DataContext and an AutoMapper IMapper that
 * it can use to read records and map them into ResponseExemption objects.
 */
using System;
using System.Collections.Generic;
using Application.Core;
using Application.Interfaces;
using Application.SetQuery;
using Application.Toolbox;
using AutoMapper;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CCTExoneracion
{
    public partial class DetailedExemption
    {
        public DetailedExemption()
        {
        }

        /// <summary>
        /// A read shape, not the entity: Estado is text here, the requester and approver appear
        /// both as identifiers and as full names, and fecha_de_aprobacion stays nullable because a
        /// request without a decision has no approval date.
        /// </summary>
        public class ResponseExemption
        {
            public int Idcontrol { get; set; }
            public string CATCurso { get; set; }
            public string Alumno { get; set; }
            public string DPI { get; set; }
            public string TipodeTransaccion { get; set; }
            public string solicitado_por { get; set; }
            public string nombreCompletoSolicitadoPor { get; set; }
            public string aprobado_por { get; set; }
            public string nombreCompletoAprobadopor { get; set; }
            public DateTime fecha_de_solicitud { get; set; }
            public DateTime? fecha_de_aprobacion { get; set; }
            public string Estado { get; set; }
            public string Comentario{ get; set; }
            public string razon_de_solicitud { get; set; }
            public decimal porcentaje_de_solicitud { get; set; }
        }
        /// <summary>
        /// The query carries no filter, so its result is not narrowed by user, student or state.
        /// </summary>
        public class Query : IRequest<Result<List<ResponseExemption>>> { }

        public partial class Handler : IRequestHandler<Query, Result<List<ResponseExemption>>>
        {
            private readonly DataContext _context;
            private readonly IMapper _mapper;
            public Handler(DataContext context, IMapper mapper)
            {
                _mapper = mapper;
                _context = context;
            }
        }
    }
}
