/*
 * Registers AutoMapper conversions from patient, provider, service-site, address, phone and
 * patient-program business objects to the DTOs used by the facility portal. The maps build on one
 * another: when a Patient is mapped, its Provider, ServiceSite and program relations are turned
 * into DTOs by whichever map in this profile fits their types. Members not configured here are
 * filled by AutoMapper's same-name convention, except on ServiceSiteDto. The profile only holds
 * configuration, so registration order doesn't matter.
 */
using AppService.Core.Models.Common;
using AppService.Core.Models.FacilityPortal;
using AppService.Frameworks.Core.Extensions;
using AutoMapper;
using cyviRix.Prm.BusinessObject;

namespace cyviRix.FrameworkBO.Patients.Mappers
{
    public class PatientAutoMapper : Profile
    {
        public PatientAutoMapper()
        {
            // A patient's name is read through its Person, and its Id is taken from PersonUid.
            // Expression-based MapFrom gives null rather than throwing when Person is null.
            CreateMap<Patient, FacilityPatientDetailsDto>()
                .ForMember(d => d.FirstName, o =>
                {
                    o.MapFrom(s => s.Person.FirstName);
                })
                .ForMember(d => d.LastName, o =>
                {
                    o.MapFrom(s => s.Person.LastName);
                })
                .ForMember(d => d.Id, o =>
                {
                    o.MapFrom(s => s.PersonUid);
                })
                .ForMember(d => d.Provider, o =>
                {
                    o.MapFrom(s => s.Provider);
                })
                .ForMember(d => d.ServiceSite, o =>
                {
                    o.MapFrom(s => s.ServiceSite);
                })
                .ForMember(d => d.PatientPrograms, o =>
                {
                    // Each RelPatientProgram in the relation collection becomes one
                    // PatientProgramDto through the RelPatientProgram map below.
                    o.MapFrom(s => s.RelPatientProgramPatient);
                });

            // Names, emails and both name forms come from the linked Person. Description gets the
            // formal full name, and FullName gets the plain one.
            CreateMap<Provider, ProviderDto>()
                .ForMember(d => d.FirstName, o =>
                {
                    o.MapFrom(s => s.Person.FirstName);
                })
                .ForMember(d => d.LastName, o =>
                {
                    o.MapFrom(s => s.Person.LastName);
                })
                .ForMember(d => d.Id, o =>
                {
                    o.MapFrom(s => s.PersonUid);
                })
                .ForMember(d => d.Description, o =>
                {
                    o.MapFrom(s => s.Person.FullNameFormal);
                })
                .ForMember(d => d.ExternalId, o =>
                {
                    o.MapFrom(s => s.ExternalID);
                })
                .ForMember(d => d.DefaultServiceSiteId, o =>
                {
                    // The default service site and financial center ids pass through AsNullable
                    // before they are assigned, so the DTO gets that helper's result rather than
                    // the raw uid.
                    o.MapFrom(s => s.DefaultServiceSiteUid.AsNullable());
                })
                .ForMember(d => d.FinancialCenterId, o =>
                {
                    o.MapFrom(s => s.FinancialCenterUid.AsNullable());
                })
                .ForMember(d => d.FullName, o =>
                {
                    o.MapFrom(s => s.Person.FullName);
                })
                .ForMember(d => d.ProviderLicense, o =>
                {
                    o.MapFrom(s => s.ProviderLicense);
                })
                .ForMember(d => d.Email1, o =>
                {
                    o.MapFrom(s => s.Person.Email1);
                })
                .ForMember(d => d.Email2, o =>
                {
                    o.MapFrom(s => s.Person.Email2);
                })
                .ForMember(d => d.SpecialityName, o =>
                {
                    // If Specialty is null, SpecialityName is left null.
                    o.MapFrom(s => s.Specialty.Name);
                });

            // Only the five members listed here are copied to the service-site DTO.
            CreateMap<ListServiceSite, ServiceSiteDto>()
                .ForMember(d => d.Id, o =>
                {
                    o.MapFrom(s => s.ServiceSiteUid);
                })
                .ForMember(d => d.ExternalId, o =>
                {
                    o.MapFrom(s => s.ExternalID);
                })
                .ForMember(d => d.FinancialCenterId, o =>
                {
                    o.MapFrom(s => s.FinancialCenterUid.AsNullable());
                })
                .ForMember(d => d.PhoneNumber, o =>
                {
                    o.MapFrom(s => s.Phone1);
                })
                .ForMember(d => d.Address, o =>
                {
                    o.MapFrom(s => s.Address);
                })
                .ForAllOtherMembers(d => d.Ignore());

            // No overrides are set, so members are copied only where the names match.
            CreateMap<Address, AddressDto>();

            CreateMap<Phone, PhoneNumberDto>()
                .ForMember(d => d.PhoneTypeName, o =>
                {
                    // The raw PhoneType value is assigned to PhoneTypeName. Its conversion follows
                    // AutoMapper's rules for the member types.
                    o.MapFrom(s => s.PhoneType);
                })
                .ForMember(d => d.PhoneTypeId, o =>
                {
                    o.MapFrom(s => s.PhoneTypeUid);
                })
                .ForMember(d => d.PhoneTypeNameUid, o =>
                {
                    // The same PhoneTypeUid fills both PhoneTypeId and PhoneTypeNameUid, so the
                    // two always hold equal values.
                    o.MapFrom(s => s.PhoneTypeUid);
                });

            // A program read directly from the list keeps its own Name by convention. Only
            // ExternalID and the uid need renaming.
            CreateMap<ListPatientProgram, PatientProgramDto>()
                .ForMember(d => d.ExternalId, o =>
                {
                    o.MapFrom(s => s.ExternalID);
                })
                .ForMember(d => d.Id, o =>
                {
                    o.MapFrom(s => s.PatientProgramUid);
                });

            // A program relation has no name or external id of its own, so those values are read
            // through its PatientProgram navigation. The Id still comes from the relation's
            // PatientProgramUid, so it matches what the ListPatientProgram map produces for the
            // same program.
            CreateMap<RelPatientProgram, PatientProgramDto>()
                .ForMember(d => d.Name, o =>
                {
                    o.MapFrom(s => s.PatientProgram.Name);
                })
                .ForMember(d => d.ExternalId, o =>
                {
                    o.MapFrom(s => s.PatientProgram.ExternalID);
                })
                .ForMember(d => d.Id, o =>
                {
                    o.MapFrom(s => s.PatientProgramUid);
                });
        }
    }
}
