/*
 * Creates a course from the request DTO and returns the saved row. It refuses the request if a
 * course already has the same code or name, or if the Moodle settings check fails. Otherwise it
 * gives the code a numbered suffix one above the highest already used for that prefix and saves
 * the row. It then uploads the image and the banner under that final code and saves their names on
 * the same row in a second save.
 */
using Application.Core;
using Application.DTOs;
using Application.Fotos;
using Application.Interfaces;
using Application.Toolbox;
using AutoMapper;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Application.CATCurso
{
    public class Create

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
                // Compares the stored codes with the requested value exactly as sent, before any
                // suffix is added. Any match on code or name causes a failure further down.
                var cursos = await _context.CATCursos.Where(x => x.CodigoCurso == request.cursos.CodigoCurso || x.Nombre == request.cursos.Nombre).ToListAsync() ;
                int correlativo = 0;
                // Picks the highest suffix among codes whose first two characters equal the
                // requested prefix. The suffixes are compared as numbers, so "100" beats "99"; a
                // code without a hyphen has no suffix and is passed over.
                int? maxCorrelativo = _context.CATCursos.Where(x => (x.CodigoCurso.Substring(0, 2) == request.cursos.CodigoCurso)).ToList().Select(q => {
                    string[] parts = q.CodigoCurso.Split('-');
                    // A code with a hyphen must have a numeric part after its first hyphen,
                    // because int.Parse throws on anything else.
                    return parts.Length > 1 ? int.Parse(parts[1]) : (int?)null;
                }).Max();
                // Max over an empty sequence, or over nothing but nulls, gives null. That case
                // becomes 0, so the first course for a prefix is numbered 1.
                correlativo = (maxCorrelativo != null ? maxCorrelativo.Value : 0);
                correlativo++;

                ToolBoxHelper _helper = new ToolBoxHelper();
                // Both checks run after the suffix is worked out but before anything is written,
                // so a rejected request changes no data.
                if (cursos.Count() > 0)
                {
                    return Result<CATCursos>.Failure("Ya se encuentra un curso guardado con la misma informacion");
                }
                if(!_helper.CheckConfMoodle()){
                    return Result<CATCursos>.Failure(
                        "Se encontro un error con la configuracion de Moodle contacta al administador"
                    );
                }
                // Numbers under 10 are padded to two digits. For example, a highest suffix of 7
                // gives 8, so "AB" becomes "AB-08". Numbers from 100 up keep all their digits.
                var curso = new CATCursos
                {
                    CodigoCurso = request.cursos.CodigoCurso + "-" + (correlativo < 10 ? "0"+correlativo.ToString() : correlativo.ToString()),
                    Nombre = request.cursos.Nombre,
                    Objetivos = request.cursos.Objetivos,
                    Modalidad = request.cursos.Modalidad,
                    Contacto = request.cursos.Contacto,
                    IFrame = request.cursos.IFrame,
                    Competencias = request.cursos.Competencias, 
                    Perfil = request.cursos.Perfil,
                    Metodologia = request.cursos.Metodologia, 
                    Contenido = request.cursos.Contenido,
                    Nivel = request.cursos.Nivel,
                    Certificacion = request.cursos.Certificacion,
                    Phone = request.cursos.Phone
                };
                await _context.CATCursos.AddRangeAsync(curso);
                // This first save gives the row the Id that is used to reload it after the
                // uploads.
                await _context.SaveChangesAsync();

                // The uploads happen only after the row is saved, and both are stored under the
                // final suffixed code. They differ only in the boolean argument.
                FotoUploadResult imageCourse = await _fotoAccessor.AddPhoto(request.cursos.image, curso.CodigoCurso, true);
                FotoUploadResult bannerCourse = await _fotoAccessor.AddPhoto(request.cursos.banner, curso.CodigoCurso, false);

                CATCursos updateCurso = await _context.CATCursos.Where( x => (x.Id == curso.Id)).FirstOrDefaultAsync();
                // A null upload result leaves that URL column null instead of failing the request.
                updateCurso.imageUrl = (imageCourse != null ? imageCourse.ImageName : null);
                updateCurso.bannerUrl = (bannerCourse != null ? bannerCourse.ImageName : null);
                // A second save is needed because the file names are known only after the uploads.
                await _context.SaveChangesAsync();

                return Result<CATCursos>.Success(
                _mapper.Map<CATCursos>(updateCurso)
                );
            }
        }
    }
}
