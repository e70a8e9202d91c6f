/*
 * Declares the SGPersona Edit command. Command carries an SGPersona and CommandValidator checks it
 * with PersonaValidator. Handler, declared partial, receives the DataContext, AutoMapper,
 * IUserAccessor and Identity's UserManager for AppUser through its constructor.
 */
using Application.Core;
using Application.Interfaces;
using AutoMapper;
using Domain;
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Identity;
using Persistence;

namespace Application.SGPersonas
{
    public partial class Edit
    {
        public class Command:IRequest<Result<Unit>>
        {
            public SGPersona SGPersona {get;set;}
        }
        /// <summary>
        /// Applies the same PersonaValidator as Create, so both commands enforce the same rules on
        /// SGPersona.
        /// </summary>
        public class CommandValidator:AbstractValidator<Command>
        {
            public CommandValidator()
            {
                RuleFor(x=>x.SGPersona).SetValidator(new PersonaValidator());
            }
        }
        public partial class Handler : IRequestHandler<Command,Result<Unit>>
        {
            private readonly DataContext _context;
            private readonly IMapper _mapper;
            private readonly IUserAccessor _userAccessor;
            /// <summary>
            /// UserManager&lt;AppUser&gt; is ASP.NET Core Identity's service for reading and
            /// updating AppUser accounts.
            /// </summary>
            private readonly UserManager<AppUser> _userManager;
            public Handler(DataContext context,IMapper mapper,IUserAccessor userAccessor,UserManager<AppUser> userManager)
            {
                _mapper = mapper;
                _userAccessor = userAccessor;
                _context = context;
                _userManager = userManager;
            }
        }

    }
}
