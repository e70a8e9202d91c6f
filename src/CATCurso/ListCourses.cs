/*
 * Returns every CATEdiciones row projected to LstCourseEditions, with no filtering, sorting or
 * paging, wrapped in a Success result.
 */
using System.Threading.Tasks;
using System.Threading;
using System;
using MediatR;
using Persistence;
using System.Collections.Generic;
using Domain;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using Application.DTOs;
using Application.Core;
using AutoMapper;
using Application.Interfaces;
using AutoMapper.QueryableExtensions;
using Application.Fotos;
using Microsoft.Extensions.Options;
using Application.Settings;

namespace Application.CATCurso
{
    public class ListCourses
    {
        public class Query : IRequest<Result<List<LstCourseEditions>>>
        {
            public string Professor { get; set; }
            public string Search { get; set; }
            public int Code { get; set; }
        }
        public class Handler : IRequestHandler<Query, Result<List<LstCourseEditions>>>
        {
            private readonly DataContext _context;
            public Handler(DataContext context)
            {
                _context = context;
            }

            public async Task<Result<List<LstCourseEditions>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // ProjectTo turns the AutoMapper map into the SQL select, so only the columns the
                // mapped members need are read. The map pairs members by matching names. A new
                // MapperConfiguration is built on every call instead of using an injected mapper.
                var classEditions = await _context.CATEdiciones.ProjectTo<LstCourseEditions>(new MapperConfiguration(cfg => cfg.CreateMap<CATEdiciones, LstCourseEditions>())).ToListAsync();

                return Result<List<LstCourseEditions>>.Success(classEditions);
            }
        }
    }
}
