/*
 * Checks four areas, each on a fresh composition root from TestRoot.Create: portal accounts for
 * service sites, the facility portal settings service, the medical device XML extractor, and the
 * AutoMapper type maps. The portal tests share a Portal holder that SeedPortal fills with one site
 * and two people who have web rows, saved in one context. Each test then asks the root for new
 * object contexts. It acts through one context and, for most checks, reads the result back through
 * another. The extractor and mapper tests need no seeded rows, except the patient mapping test,
 * which builds its own provider, site and program graph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppService.Core.Models.AppointmentQueue;
using AppService.Core.Models.Configuration;
using AppService.Core.Models.FacilityPortal;
using AppService.Core.Models.FND.History;
using AppService.Core.Models.History;
using AppService.Core.Models.RxWorkflow;
using AppService.Frameworks.Core.Mappers;
using AppService.Frameworks.Validation;
using ApplicationServer;
using AutoMapper;
using cyviRix.FrameworkBO.FND.History.MedicalDevice;
using cyviRix.FrameworkBO.Interfaces.FacilityPortal;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using Xunit;

namespace FrameworkBO.Tests
{
    /// <summary>Facility portal sites and settings, medical device XML and the mapper profiles, from the program's root.</summary>
    public class QueuesPortalTests
    {
        #region Facility portal

        /// <summary>
        /// Holds the root, the site-account service and the uids of the seeded site and people, so
        /// that helpers and tests can open contexts on the same database.
        /// </summary>
        private sealed class Portal
        {
            public CompositionRoot Root;
            public IFacilityPortalServiceSiteService Sites;
            public Guid Site, Pat, Lou;

            /// <summary>
            /// Every call asks the root's database context for a context named "test". Writers wrap
            /// it in using blocks and call SaveChanges before it is disposed.
            /// </summary>
            public ObjectContext Context() => Root.DBContext.GetObjectContext("test");
        }

        /// <summary>The North clinic site and two portal users, Pat Portal and Lou Lane.</summary>
        private static Portal SeedPortal()
        {
            var p = new Portal { Root = TestRoot.Create() };
            p.Sites = p.Root.GetInstance<IFacilityPortalServiceSiteService>();
            using (ObjectContext oc = p.Context())
            {
                // ServiceSiteUid is read before SaveChanges, so the key already exists once the
                // factory creates the object.
                ListServiceSite site = new ListServiceSiteFactory(oc).CreateObject();
                site.Name = "North clinic";
                p.Site = site.ServiceSiteUid;
                // The access flags differ on purpose: p.Pat gets true and p.Lou gets null. Both
                // later receive accounts, so a null flag is not refused. Only the false flag given
                // to the extra user in the refusal test is refused.
                p.Pat = PortalUser(oc, "Pat", "Portal", true);
                p.Lou = PortalUser(oc, "Lou", "Lane", null);
                oc.SaveChanges();
            }
            return p;
        }

        /// <summary>
        /// Creates a person plus a PersonWeb row keyed by that person's uid, and stores the
        /// tri-state portal access flag on the web row.
        /// </summary>
        private static Guid PortalUser(ObjectContext oc, string first, string last, bool? access)
        {
            Person person = ChartData.NewPerson(oc, first, last);
            new PersonWebFactory(oc).CreateObject(person.PersonUid).FacilityPortalWebAccess = access;
            return person.PersonUid;
        }

        /// <summary>
        /// Creates the account in its own context and asserts success, using the first error as the
        /// failure message. It saves only after the assert, so a failed call leaves nothing stored.
        /// </summary>
        private static CreateServiceSiteAccountDto CreateAndSave(Portal p, Guid person)
        {
            using (ObjectContext oc = p.Context())
            {
                CommandResult<CreateServiceSiteAccountDto> result = p.Sites.CreateAccount(oc, person, p.Site);
                Assert.True(result.IsSuccess, result.GetFirstError());
                oc.SaveChanges();
                return result.Value;
            }
        }

        [Fact]
        public void GivesPortalUsersAccessToAServiceSiteThroughItsUserGroup()
        {
            Portal p = SeedPortal();

            CreateServiceSiteAccountDto pat = CreateAndSave(p, p.Pat);
            // The second account goes through a separate context after the first one is saved, so
            // it must find the group the first call created.
            CreateServiceSiteAccountDto lou = CreateAndSave(p, p.Lou);

            Assert.True(pat.Success);
            // Both calls return the same group id, so a site gets one group that later members
            // join.
            Assert.Equal(pat.UserGroupId, lou.UserGroupId);
            ObjectContext oc = p.Context();
            ListUserGroup group = new ListUserGroupFactory(oc).FindObject(pat.UserGroupId);
            Assert.Equal("North clinic", group.Name);
            // The group's notes are built from the site name, while its name is the site name
            // itself.
            Assert.Equal("User group for facility North clinic", group.Notes);
            // Both sides are ordered by guid because the member rows come back in no set order.
            Assert.Equal(new[] { p.Pat, p.Lou }.OrderBy(g => g), new UserGroupMemberFactory(oc).Find("UserGroupUid = {0}", group.UserGroupUid).Select(m => m.MemberUserUid).OrderBy(g => g));
            Assert.Equal(2, new RelServiceSitePersonWebFactory(oc).Find("ServiceSiteUid = {0}", p.Site).Count);
            // Two account creations produce two person-web links but only one site-to-group link.
            Assert.Single(new RelServiceSiteUserGroupFactory(oc).Find("ServiceSiteUid = {0}", p.Site));
        }

        [Fact]
        public void RefusesPortalAccessToUnknownNonPortalUsersAndInactiveSites()
        {
            Portal p = SeedPortal();
            Guid noWeb, noAccess;
            using (ObjectContext oc = p.Context())
            {
                // This person has no PersonWeb row, unlike PortalUser's people, which triggers the
                // "does not exist" error.
                noWeb = ChartData.NewPerson(oc, "Nat", "Noweb").PersonUid;
                noAccess = PortalUser(oc, "Ned", "Staff", false);
                oc.SaveChanges();
            }
            // One unsaved context serves every refusal, so nothing from these calls is committed.
            ObjectContext test = p.Context();

            Assert.Equal("Invalid person id personId", p.Sites.CreateAccount(test, Guid.NewGuid(), p.Site).GetFirstError());
            Assert.Equal("PersonWeb does not exist for Nat Noweb", p.Sites.CreateAccount(test, noWeb, p.Site).GetFirstError());
            Assert.Equal("Ned Staff is not a Facility Portal user", p.Sites.CreateAccount(test, noAccess, p.Site).GetFirstError());
            // The site is marked inactive only in this unsaved context. The service therefore
            // checks site state through the context it is given. p.Pat is otherwise valid, so the
            // site is the sole cause of the error.
            new ListServiceSiteFactory(test).FindObject(p.Site).Inactive = true;
            Assert.Equal("Invalid service site id serviceSiteId", p.Sites.CreateAccount(test, p.Pat, p.Site).GetFirstError());
        }

        [Fact]
        public void DeletesAServiceSitesUserGroupWithItsMembersAndAccess()
        {
            Portal p = SeedPortal();
            Guid group = CreateAndSave(p, p.Pat).UserGroupId;

            using (ObjectContext oc = p.Context())
            {
                // Deletion reports the text "Success" as its value rather than a flag.
                Assert.Equal("Success", p.Sites.DeleteServiceSiteUserGroup(oc, p.Site).Value);
                oc.SaveChanges();
            }

            ObjectContext check = p.Context();
            // The group, its member rows and both kinds of site link are all gone after the save.
            Assert.Null(new ListUserGroupFactory(check).FindObject(group));
            Assert.Empty(new UserGroupMemberFactory(check).Find("UserGroupUid = {0}", group));
            Assert.Empty(new RelServiceSiteUserGroupFactory(check).Find("ServiceSiteUid = {0}", p.Site));
            Assert.Empty(new RelServiceSitePersonWebFactory(check).Find("ServiceSiteUid = {0}", p.Site));
            // Deleting again on a site that no longer has a group still returns "Success".
            Assert.Equal("Success", p.Sites.DeleteServiceSiteUserGroup(check, p.Site).Value);
        }

        [Fact]
        public void KeepsAServiceSitesUserGroupWhileMessagesOrPatientsUseIt()
        {
            Portal p = SeedPortal();
            Guid group = CreateAndSave(p, p.Pat).UserGroupId;
            ObjectContext oc = p.Context();

            // A message row that refers to the group blocks deletion, even though the row is never
            // saved.
            new MessageUserFactory(oc).CreateObject().UserGroupUid = group;
            Assert.Equal("A message exists for this service site user group.", p.Sites.DeleteServiceSiteUserGroup(oc, p.Site).GetFirstError());
            // A new context drops the unsaved message row, so the second refusal comes from the
            // patient alone.
            oc = p.Context();
            new PatientFactory(oc).CreateObject(Guid.NewGuid()).ServiceSiteUid = p.Site;
            Assert.Equal("A patient is associated to this service site.", p.Sites.DeleteServiceSiteUserGroup(oc, p.Site).GetFirstError());
            // After both refusals the group is still present in the context.
            Assert.NotNull(new ListUserGroupFactory(oc).FindObject(group));
        }

        [Fact]
        public void WritesAndReadsTheFacilityPortalSettings()
        {
            CompositionRoot root = TestRoot.Create();
            IFacilityPortalSettingsService service = root.GetInstance<IFacilityPortalSettingsService>();
            Guid template = Guid.NewGuid(), frontDesk = Guid.NewGuid();
            // Read before anything is posted. The nulls asserted below show that no templates and
            // no size limit exist at first.
            FacilityPortalConfigurationsDto shipped = service.GetFacilityPortalConfigurationDto(root.DBContext.GetObjectContext("shipped")).Value;
            var settings = new FacilityPortalConfigurationsDto
            {
                ClinicalSummaryTemplates = new[]
                {
                    new FacilityPortalConfigurationsDto.FormattingTemplateDto { FormattingTemplateUid = template, Name = "Summary" },
                    new FacilityPortalConfigurationsDto.FormattingTemplateDto { FormattingTemplateUid = Guid.Empty, Name = "No template" }
                },
                UsersAndUserGroups = new[] { new FacilityPortalConfigurationsDto.UserAndUserGroupDto { Uid = frontDesk, Name = "Front desk" } },
                AllowedAttachmentExtensions = "pdf;jpg",
                AttachmentSizeLimit = 2048
            };

            using (ObjectContext oc = root.DBContext.GetObjectContext("post"))
            {
                Assert.True(service.PostFacilityPortalConfiguration(oc, settings).Value);
                oc.SaveChanges();
            }
            // Read back through a context separate from the one that posted and saved.
            FacilityPortalConfigurationsDto read = service.GetFacilityPortalConfigurationDto(root.DBContext.GetObjectContext("read")).Value;

            Assert.Null(shipped.ClinicalSummaryTemplates);
            Assert.Null(shipped.AttachmentSizeLimit);
            Assert.Equal(template, Assert.Single(read.ClinicalSummaryTemplates).FormattingTemplateUid);
            // A predicate picks out the front desk entry, because the list may hold other users or
            // groups too.
            Assert.Equal("Front desk", Assert.Single(read.UsersAndUserGroups, u => u.Uid == frontDesk).Name);
            Assert.Equal("pdf;jpg", read.AllowedAttachmentExtensions);
            Assert.Equal(2048, read.AttachmentSizeLimit);
            // The post leaves the number limit unset, and it reads back as null.
            Assert.Null(read.AttachmentNumberLimit);
        }

        [Fact]
        public void RefusesToPostPortalSettingsWithoutAContextOrAParameterRow()
        {
            CompositionRoot root = TestRoot.Create();
            IFacilityPortalSettingsService service = root.GetInstance<IFacilityPortalSettingsService>();
            var settings = new FacilityPortalConfigurationsDto
            {
                ClinicalSummaryTemplates = new FacilityPortalConfigurationsDto.FormattingTemplateDto[0],
                UsersAndUserGroups = new FacilityPortalConfigurationsDto.UserAndUserGroupDto[0]
            };
            ObjectContext oc = root.DBContext.GetObjectContext("post");
            // The number-limit parameter row is deleted only in this unsaved context. Posting
            // through the same context then fails on the missing row.
            new ListProductParameterFactory(oc).FindObject(SystemGuid.ProductParameter_FacilityPortal_AttachmentNumberLimit).Delete();

            // A null context is refused with its own message before the parameter rows are
            // checked.
            Assert.Equal("ObjectContext has not been initialized.", service.PostFacilityPortalConfiguration(null, settings).GetFirstError());
            Assert.Equal("List Product Parameter entry for attachment number limit does not exist.", service.PostFacilityPortalConfiguration(oc, settings).GetFirstError());
        }

        #endregion

        #region Medical devices

        /// <summary>
        /// Device XML in a default namespace with all the fields the test reads except deviceHCTP,
        /// which is absent so that its missing-field text can be checked.
        /// </summary>
        private const string Gudid = "<gudid xmlns=\"http://www.fda.gov/cdrh/gudid\"><device><deviceDescription>Total knee implant</deviceDescription>"
            + "<brandName>FlexKnee</brandName><companyName>Ortho Inc</companyName><versionModelNumber>FK-2</versionModelNumber>"
            + "<MRISafetyStatus>MR Conditional</MRISafetyStatus><labeledContainsNRL>false</labeledContainsNRL>"
            + "<gmdnTerms><gmdn><gmdnPTName>Knee prosthesis</gmdnPTName></gmdn></gmdnTerms></device></gudid>";

        [Fact]
        public void ParsesGudidDeviceXmlNotingMissingFields()
        {
            MedicalDeviceXmlExtractor extractor = TestRoot.Create().GetInstance<MedicalDeviceXmlExtractor>();

            MedicalDeviceData device = extractor.GetMedicalDeviceData(Gudid);

            // The device name comes from the GMDN term, not from the brand name, which is returned
            // separately.
            Assert.Equal("Knee prosthesis", device.DeviceName);
            Assert.Equal("Total knee implant", device.DeviceDescription);
            Assert.Equal("MR Conditional", device.MriSafetyStatus);
            // Boolean content is returned as its raw text.
            Assert.Equal("false", device.ContainsNaturalRubberLatex);
            Assert.Equal("Ortho Inc", device.CompanyName);
            Assert.Equal("FlexKnee", device.BrandName);
            Assert.Equal("FK-2", device.ModelNumber);
            // A missing element yields a message naming its dotted path instead of null.
            Assert.Equal("gudid.device.deviceHCTP does not exist.", device.DeviceHctp);
            // Empty input gives a data object whose fields are null, not missing-field messages.
            Assert.Null(extractor.GetMedicalDeviceData("").DeviceName);
        }

        [Fact]
        public void ParsesUdiXmlNotingMissingFields()
        {
            MedicalDeviceXmlExtractor extractor = TestRoot.Create().GetInstance<MedicalDeviceXmlExtractor>();

            MedicalDeviceUniqueDeviceData udi = extractor.GetMedicalDeviceUniqueDeviceData(
                "<NlmMedicalDeviceUdiDto><UniqueDeviceIdentifier>(01)00884521000000(17)270131(10)L7</UniqueDeviceIdentifier>"
                + "<DeviceIdentifier>00884521000000</DeviceIdentifier><ExpirationDate>2027-01-31</ExpirationDate><LotNumber>L7</LotNumber>"
                + "<IssuingAgency>GS1</IssuingAgency><SerialNumber></SerialNumber></NlmMedicalDeviceUdiDto>");

            Assert.Equal("(01)00884521000000(17)270131(10)L7", udi.UniqueDeviceIdentifier);
            Assert.Equal("00884521000000", udi.DeviceIdentifier);
            Assert.Equal("2027-01-31", udi.ExpirationDate);
            Assert.Equal("L7", udi.LotNumber);
            Assert.Equal("GS1", udi.IssuingAgency);
            // SerialNumber is present but empty, and it is reported the same way as the absent
            // ManufacturingDate and DonationId.
            Assert.Equal("NlmMedicalDeviceUdiDto.SerialNumber does not exist.", udi.SerialNumber);
            Assert.Equal("NlmMedicalDeviceUdiDto.ManufacturingDate does not exist.", udi.ManufacturingDate);
            Assert.Equal("NlmMedicalDeviceUdiDto.DonationId does not exist.", udi.DonationId);
            // Null input behaves like empty input: the object is returned with null fields.
            Assert.Null(extractor.GetMedicalDeviceUniqueDeviceData(null).LotNumber);
        }

        #endregion

        #region Mapper profiles

        [Fact]
        public void MapperProfilesLoadIntoTheProgramsConfiguration()
        {
            // Takes the configuration from the IMapper the root supplies, so these checks cover
            // the profiles the program registers.
            IConfigurationProvider configuration = TestRoot.Create().GetInstance<IMapper>().ConfigurationProvider;

            Assert.NotNull(configuration.FindTypeMapFor<AppointmentQueueDetail, AppointmentQueueDetailDto>());
            Assert.NotNull(configuration.FindTypeMapFor<VisitNoteSummary, VisitNoteSummaryDto>());
            // The UI configuration map is registered in both directions, entity to DTO and back.
            Assert.NotNull(configuration.FindTypeMapFor<ListUIConfiguration, UIConfigurationDto>());
            Assert.NotNull(configuration.FindTypeMapFor<UIConfigurationDto, ListUIConfiguration>());
            Assert.NotNull(configuration.FindTypeMapFor<ListDxTileConfiguration, DxTileConfigurationDto>());
            Assert.NotNull(configuration.FindTypeMapFor<ViewRxWorkflowQueue2, RxWorkflowQueueDto>());
            Assert.NotNull(configuration.FindTypeMapFor<ViewRxWorkflowQueue2, RxWorkflowQueueItemDto>());
            Assert.NotNull(configuration.FindTypeMapFor<Patient, FacilityPatientDetailsDto>());
            Assert.NotNull(configuration.FindTypeMapFor<ListHistoryGroup, HistoryGroupDto>());
            Assert.NotNull(configuration.FindTypeMapFor<MedicalDeviceDto, PatientMedicalDeviceDto>());
        }

        [Fact]
        public void MapsAFacilityPortalPatientWithProviderSiteAndPrograms()
        {
            CompositionRoot root = TestRoot.Create();
            Guid patientUid, programUid;
            using (ObjectContext oc = root.DBContext.GetObjectContext("seed"))
            {
                Person doctor = new PersonFactory(oc).CreateObject();
                doctor.Prefix = "Dr.";
                doctor.FirstName = "Ann";
                doctor.LastName = "Lee";
                Provider provider = new ProviderFactory(oc).CreateObject(doctor.PersonUid);
                provider.ExternalID = "P-7";
                // The license is stored as the number 1, and the DTO reads it back as the string
                // "1".
                provider.ProviderLicense = 1;
                ListSpecialty specialty = new ListSpecialtyFactory(oc).CreateObject();
                specialty.Name = "Cardiology";
                provider.SpecialtyUid = specialty.SpecialtyUid;
                Address address = new AddressFactory(oc).CreateObject();
                address.City = "Springfield";
                Phone phone = new PhoneFactory(oc).CreateObject();
                phone.PhoneNumber = "555-0100";
                phone.PhoneType = "Office";
                ListServiceSite site = new ListServiceSiteFactory(oc).CreateObject();
                site.ExternalID = "S-1";
                site.AddressUid = address.AddressUid;
                site.Phone1Uid = phone.PhoneUid;
                Person jane = new PersonFactory(oc).CreateObject();
                jane.FirstName = "Jane";
                jane.LastName = "Doe";
                Patient patient = new PatientFactory(oc).CreateObject(jane.PersonUid);
                patient.ProviderUid = provider.PersonUid;
                patient.ServiceSiteUid = site.ServiceSiteUid;
                ListPatientProgram program = new ListPatientProgramFactory(oc).CreateObject();
                program.Name = "Diabetes care";
                RelPatientProgram link = new RelPatientProgramFactory(oc).CreateObject();
                link.PatientUid = patient.PersonUid;
                link.PatientProgramUid = program.PatientProgramUid;
                patientUid = patient.PersonUid;
                programUid = program.PatientProgramUid;
                oc.SaveChanges();
            }
            // The stored patient is loaded through a new context, so the provider, site and
            // program come from saved rows.
            Patient stored = new PatientFactory(root.DBContext.GetObjectContext("map")).FindObject(patientUid);

            FacilityPatientDetailsDto dto = root.GetInstance<IAutoTypeMapper<Patient, FacilityPatientDetailsDto>>().Map(stored);

            Assert.Equal(patientUid, dto.Id);
            Assert.Equal("Jane", dto.FirstName);
            // Description includes the prefix, while FullName has only the first and last names.
            Assert.Equal("Dr. Ann Lee", dto.Provider.Description);
            Assert.Equal("Ann Lee", dto.Provider.FullName);
            Assert.Equal("Cardiology", dto.Provider.SpecialityName);
            Assert.Equal("1", dto.Provider.ProviderLicense);
            // The provider has no default site set, and the DTO leaves it null.
            Assert.Null(dto.Provider.DefaultServiceSiteId);
            Assert.Equal("S-1", dto.ServiceSite.ExternalId);
            Assert.Equal("Springfield", dto.ServiceSite.Address.City);
            Assert.Equal("Office", dto.ServiceSite.PhoneNumber.PhoneTypeName);
            Assert.Equal("555-0100", dto.ServiceSite.PhoneNumber.PhoneNumber);
            // One link row gives exactly one program, which carries the program's own uid and
            // name.
            var enrolled = Assert.Single(dto.PatientPrograms);
            Assert.Equal(programUid, enrolled.Id);
            Assert.Equal("Diabetes care", enrolled.Name);
        }

        [Fact]
        public void MapsHistoryGroupsByEffectiveNameAndDevicesByConvention()
        {
            CompositionRoot root = TestRoot.Create();
            ObjectContext oc = root.DBContext.GetObjectContext("map");
            ListHistoryGroup renamed = new ListHistoryGroupFactory(oc).CreateObject();
            renamed.Name = "Surgical history";
            // When CustomName is set it replaces Name in the DTO. A group without one keeps its
            // Name.
            renamed.CustomName = "Operations";
            ListHistoryGroup plain = new ListHistoryGroupFactory(oc).CreateObject();
            plain.Name = "Family history";
            IAutoTypeMapper<ListHistoryGroup, HistoryGroupDto> mapper = root.GetInstance<IAutoTypeMapper<ListHistoryGroup, HistoryGroupDto>>();

            HistoryGroupDto operations = mapper.Map(renamed);

            Assert.Equal("Operations", operations.Name);
            Assert.Equal(renamed.HistoryGroupUid, operations.HistoryGroupId);
            Assert.Equal("Family history", mapper.Map(plain).Name);
            // An empty device DTO still maps to a non-null result.
            Assert.NotNull(root.GetInstance<IAutoTypeMapper<MedicalDeviceDto, PatientMedicalDeviceDto>>().Map(new MedicalDeviceDto()));
        }

        #endregion
    }
}
