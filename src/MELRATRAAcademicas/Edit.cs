/*
 * Updates an existing MELRATRAAcademica. Command carries the new values and CommandValidator
 * checks them. Handler loads the stored row by IdAcademica, copies the values onto it with
 * AutoMapper and saves.
 */
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using AutoMapper;
using Domain;
using FluentValidation;
using MediatR;
using Persistence;

namespace Application.MELRATRAAcademicas
{
    public class Edit
    {
        public class Command:IRequest<Result<Unit>>
        {
            public MELRATRAAcademica MELRATRAAcademica {get;set;}
        }
        public class CommandValidator:AbstractValidator<Command>
        {
            public CommandValidator()
            {
                RuleFor(x=>x.MELRATRAAcademica).SetValidator(new MELRATRAAcademicaValidator());
            }
        }
        public class Handler : IRequestHandler<Command,Result<Unit>>
        {
            private readonly DataContext _context;
            private readonly IMapper _mapper;
            public Handler(DataContext context,IMapper mapper)
            {
                _mapper = mapper;
                _context = context;
            }

            public async Task<Result<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                // IdAcademica inside the incoming entity selects which stored row is changed.
                var MELRATRAAcademica = await _context.MELRATRAAcademica.FindAsync(request.MELRATRAAcademica.IdAcademica);
                if(MELRATRAAcademica == null){
                    // A missing row returns null, not a Failure result.
                    return null;
                }
                // Map copies onto the tracked instance instead of creating a new one, so change
                // tracking sees the edits.
                _mapper.Map(request.MELRATRAAcademica,MELRATRAAcademica);
                // If the new values equal the stored ones, no change is tracked, the count is 0
                // and the failure message is returned.
                var result = await _context.SaveChangesAsync()>0;
                if(!result){
                    return Result<Unit>.Failure("Error al actualizar datos el Grado Academico");
                }
                return Result<Unit>.Success(Unit.Value);
            }
        }

    }
}
