/*
 * Looks up the stored blobs attached to one record: a MediatR query names a record type and id,
 * and the handler joins the file-link table to the blob table and returns the matching blobs
 * wrapped in a successful Result.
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
using AutoMapper.QueryableExtensions;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application
{
    public class GetList
    {
        public class Query : IRequest<Result<List<FileStorageBlob>>>
        {
            public int Id { get; set; }
            public string ContentType { get; set; }
        }

        public class Handler: IRequestHandler<Query, Result<List<FileStorageBlob>>>
        {
            private readonly DataContext _context;
            public Handler(DataContext context)
            {
                _context = context;
            }

            public async Task<Result<List<FileStorageBlob>>> Handle(Query request,
                CancellationToken cancellationToken)
            {
                // Each CATFiles link whose RecordType equals ContentType and whose RecordId equals
                // Id contributes its blob. No match yields an empty list that still counts as
                // success, and two links to one blob return it twice.
                return Result<List<FileStorageBlob>>.Success(await (from a in _context.CATFiles 
                                                                    join b in _context.FileStorageBlobs on a.FileStorageBlob equals b.Id
                                                                    where a.RecordType == request.ContentType && a.RecordId== request.Id
                                                                    select b).ToListAsync());
            }
        }
    }
}
