/*
 * Registers the AutoMapper maps used across the application. Same-type maps let one instance's
 * values be copied onto another of the same class, and DTO maps convert between transport and
 * domain shapes. A few members are filled from related data, such as a host attendee, a user's
 * main photo or attached files. ReverseMap calls add the opposite direction.
 */
using System.Linq;
using Application.Activities;
using Application.DTOs;
using AutoMapper;
using Domain;
using Application.SGPersonas;

namespace Application.Core
{
    public class MappingProfiles : Profile
    {
        public MappingProfiles()
        {
            CreateMap<Activity, Activity>(); //Mapeo de actividad
            // HostUsername comes from the first attendee flagged IsHost and reads that attendee's
            // AppUser, so Attendees and their users must be loaded or projected for it to get a
            // value.
            CreateMap<Activity, ActivityDto>()
                .ForMember(d => d.HostUsername, o => o.MapFrom(s => s.Attendees.FirstOrDefault(x => x.IsHost).AppUser.UserName));

            // An attendee maps to a profile through its AppUser, and the remaining profile members
            // are matched by name.
            CreateMap<ActivityAttendee, Profiles.Profile>()
                .ForMember(d => d.DisplayName, o => o.MapFrom(s => s.AppUser.DisplayName))
                .ForMember(d => d.userName, o => o.MapFrom(s => s.AppUser.UserName))
                .ForMember(d => d.Bio, o => o.MapFrom(s => s.AppUser.Bio));
                
            CreateMap<SGPersona, Domain.SGPersona>(); //Mapeo de personas
            CreateMap<MELRATRANacionalidad, Domain.MELRATRANacionalidad>(); //Mapeo de nacionalidad
            CreateMap<MELRATRAIdentidad, Domain.MELRATRAIdentidad>(); //Mapeo de identidad
            CreateMap<MELRATRAComunidad, Domain.MELRATRAComunidad>(); //Mapeo de comunidad
            CreateMap<MELRATRARenglon, Domain.MELRATRARenglon>(); //Mapeo de renglon
            CreateMap<MELRATRAEntidad, Domain.MELRATRAEntidad>(); //Mapeo de entidad
            CreateMap<MELRATRAAcademica, Domain.MELRATRAAcademica>(); //Mapemo de formacion academica
            CreateMap<MELRATRAEstCivil, Domain.MELRATRAEstCivil>(); //Mapeo de estado civil
            CreateMap<MELRATRADepartamento, Domain.MELRATRADepartamento>(); 
            CreateMap<MELRATRAMunicipio, Domain.MELRATRAMunicipio>(); 
            CreateMap<CCTPlanCuotas, Domain.CCTPlanCuotas>(); 
            CreateMap<Application.DTOs.CCTPlanCuotasDto, Domain.CCTPlanCuotas>();
            CreateMap<CATModulos, Domain.CATModulos>(); 
            CreateMap<CATEdiciones, Domain.CATEdiciones>(); 

            // Image takes the Url of the first photo marked IsMain, so with several main photos
            // only the first in sequence counts.
            CreateMap<AppUser, Profiles.Profile>()
                .ForMember(d => d.Image, o => o.MapFrom(s => s.Fotos.FirstOrDefault(x => x.IsMain).Url));

            CreateMap<CCTCuenta, Domain.CCTCuenta>();
            CreateMap<CCTMovimiento, Domain.CCTMovimiento>();            
            CreateMap<CCTOperacionAutomatica, Domain.CCTOperacionAutomatica>();
            CreateMap<CCTTiposDeCuenta, Domain.CCTTiposDeCuenta>();
            CreateMap<CCTTiposDeDocumento, Domain.CCTTiposDeDocumento>();
            CreateMap<CCTTiposDeTransaccion, Domain.CCTTiposDeTransaccion>();
            CreateMap<CCTTiposTransXTipoCta, Domain.CCTTiposTransXTipoCta>();
            CreateMap<CCTExoneraciones, Domain.CCTExoneraciones>();
            CreateMap<UVEventos, Domain.UVEventos>();
            CreateMap<UVNotificaciones, Domain.UVNotificaciones>();
            CreateMap<CCTRecibo, Domain.CCTRecibo>();
            // Files is mapped to the DTO's file list through the CATConveniosFiles map below, and
            // ReverseMap lets a DTO become a CATConvenios again.
            CreateMap<CATConvenios, Application.DTOs.CATConveniosDto>()
                .ForMember(f => f.Files, o => o.MapFrom(s => s.Files) ).ReverseMap();
            CreateMap<CATConveniosFiles, Application.DTOs.CATConveniosFilesDTO>().ReverseMap();
            CreateMap<MELRATRADependenciaDTO, Domain.MELRATRADependencia>();
            CreateMap<CATSolicitudConvenioDto, Domain.CATSolicitudConvenio>().ReverseMap();
            CreateMap<CATCotiDto, Domain.CATCoti>().ReverseMap();

            // The DTO's Convenio fills CCTCUR.CATConvenios because the names differ and would not
            // match by convention.
            CreateMap<ApplyPaymentDto, CCTCUR>().ForMember(f => f.CATConvenios, o => o.MapFrom(s => s.Convenio)).ReverseMap();
        }

    }
}
