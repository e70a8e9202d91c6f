/*
 * Updates an existing course from a CursosDto and returns it. The course is loaded by id, and a
 * missing course returns a Failure before anything changes. Otherwise twelve fields are copied
 * over and the image and banner are passed to the photo accessor. The returned names replace the
 * stored URLs only when a result comes back. A single SaveChangesAsync writes everything, and the
 * result is the entity run through the mapper.
 */
using System.Threading.Tasks;
using System.Threading;
using System;
using MediatR;
using Persistence;
using Domain;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using Application.DTOs;
using Application.Core;
using AutoMapper;
using Application.Interfaces;
using AutoMapper.QueryableExtensions;
using Application.Fotos;
using Microsoft.AspNetCore.Http;

namespace Application.CATCurso
{
    public class Update
    {
        public class Command : IRequest<Result<CATCursos>>
        {
            public CursosDto cursos { get; set; }
        }
        public class Handler : IRequestHandler<Command, Result<CATCursos>>
        {
            private readonly DataContext _context;
            private readonly IFotoAccessor _fotoAccessor;
            private readonly IMapper _mapper;
            public Handler(IFotoAccessor fotoAccessor, DataContext context, IMapper mapper)
            {
                _fotoAccessor = fotoAccessor;
                _context = context;
                _mapper = mapper;
            }

            public async Task<Result<CATCursos>> Handle(Command request, CancellationToken cancellationToken)
            {

                var checkCourse = await _context.CATCursos.Where(x => x.Id == request.cursos.Id).FirstOrDefaultAsync();

                if (checkCourse == null)
                {
                    return Result<CATCursos>.Failure("Informacion no encontrada");
                }
                // Every listed field is overwritten, including with null or empty values from the
                // DTO; there is no partial update.
                checkCourse.CodigoCurso = request.cursos.CodigoCurso;
                checkCourse.Nombre = request.cursos.Nombre;
                checkCourse.Objetivos = request.cursos.Objetivos;
                checkCourse.Modalidad = request.cursos.Modalidad;
                checkCourse.Contacto = request.cursos.Contacto;
                checkCourse.Competencias = request.cursos.Competencias;
                checkCourse.Perfil = request.cursos.Perfil;
                checkCourse.Metodologia = request.cursos.Metodologia;
                checkCourse.Contenido = request.cursos.Contenido;
                checkCourse.Nivel = request.cursos.Nivel;
                checkCourse.Certificacion = request.cursos.Certificacion;
                checkCourse.Phone = request.cursos.Phone;


                // Runs after CodigoCurso has been assigned, so both uploads use the new code. The
                // third argument is true for the image and false for the banner.
                var imageCourse = await _fotoAccessor.AddPhoto(request.cursos.image, checkCourse.CodigoCurso, true);
                var bannerCourse = await _fotoAccessor.AddPhoto(request.cursos.banner, checkCourse.CodigoCurso, false);

                // A null result leaves the stored imageUrl unchanged, and a null bannerCourse
                // likewise leaves bannerUrl unchanged.
                if (imageCourse != null)
                {
                    checkCourse.imageUrl = imageCourse.ImageName;
                }
                if (bannerCourse != null)
                {
                    checkCourse.bannerUrl = bannerCourse.ImageName;
                }
                // The field changes and the new photo names are saved together; the uploads above
                // run before this call.
                await _context.SaveChangesAsync();
                return Result<CATCursos>.Success(_mapper.Map<CATCursos>(checkCourse));
            }
        }
    }
}
