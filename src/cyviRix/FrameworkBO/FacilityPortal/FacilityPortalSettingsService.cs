/*
 * Saves and loads the facility portal settings, which live in five ListProductParameter rows
 * identified by SystemGuid constants. PostFacilityPortalConfiguration writes the two collections
 * as XML text built by the Generate methods. It writes the three scalar settings straight into the
 * string or integer value of their rows. GetFacilityPortalConfigurationDto reads the same rows
 * back, parsing the XML with the matching Get methods, so the element names used for writing and
 * reading must stay in step. A missing row fails a save but only leaves a field null on a load.
 */
using AppService.Core.Models.FacilityPortal;
using AppService.Frameworks.Validation;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using Neo.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace cyviRix.FrameworkBO.FacilityPortal
{
    public class FacilityPortalSettingsService : Interfaces.FacilityPortal.IFacilityPortalSettingsService
    {
        /// <summary>
        /// Rows are updated in a fixed order, and the first missing row returns a failure. By then
        /// the rows before it already have their new values assigned on their objects. Success
        /// carries true.
        /// </summary>
        public CommandResult<bool> PostFacilityPortalConfiguration(ObjectContext objectContext, FacilityPortalConfigurationsDto facilityPortalConfigurationDto)
        {
            if (objectContext is null)
            {
                return CommandResult.Failure<bool>("ObjectContext has not been initialized.");
            }

            var listProductParameterFactory = new Prm.BusinessObject.ListProductParameterFactory(objectContext);

            var productParameter = listProductParameterFactory.FindObject(SystemGuid.ProductParameter_FacilityPortal_ClinicalSummaryFormattingModels);
            if (productParameter is null)
            {
                return CommandResult.Failure<bool>("List Product Parameter entry for clinical summary formatting models does not exist.");
            }

            // The stored XML is replaced whole, so the DTO must hold the full list of templates,
            // not just the changes.
            productParameter.XMLValue = GenerateFormattingModelXml(facilityPortalConfigurationDto.ClinicalSummaryTemplates);

            productParameter = listProductParameterFactory.FindObject(SystemGuid.ProductParameter_FacilityPortal_UserAndUserGroup);
            if (productParameter is null)
            {
                return CommandResult.Failure<bool>("List Product Parameter entry for users and user groups does not exist.");
            }

            productParameter.XMLValue = GenerateUsersAndUserGroupsXml(facilityPortalConfigurationDto.UsersAndUserGroups);

            productParameter = listProductParameterFactory.FindObject(SystemGuid.ProductParameter_FacilityPortal_AllowedAttachmentExtensions);
            if (productParameter is null)
            {
                return CommandResult.Failure<bool>("List Product Parameter entry for attachment extensions does not exist.");
            }

            productParameter.StringValue = facilityPortalConfigurationDto.AllowedAttachmentExtensions;

            productParameter = listProductParameterFactory.FindObject(SystemGuid.ProductParameter_FacilityPortal_AttachmentSizeLimit);
            if (productParameter is null)
            {
                return CommandResult.Failure<bool>("List Product Parameter entry for attachment size limit does not exist.");
            }

            // The DTO's value is assigned as is, so a null limit is stored as null in
            // IntegerValueNull.
            productParameter.IntegerValueNull = facilityPortalConfigurationDto.AttachmentSizeLimit;

            productParameter = listProductParameterFactory.FindObject(SystemGuid.ProductParameter_FacilityPortal_AttachmentNumberLimit);
            if (productParameter is null)
            {
                return CommandResult.Failure<bool>("List Product Parameter entry for attachment number limit does not exist.");
            }

            productParameter.IntegerValueNull = facilityPortalConfigurationDto.AttachmentNumberLimit;

            return CommandResult.Success(true);
        }

        /// <summary>
        /// Builds an XML comment followed by a CollectionList root with one Entry per template,
        /// each holding a FormattingTemplateUid and a Name element. An empty sequence gives a
        /// CollectionList with no entries. XDocument.ToString writes no XML declaration.
        /// </summary>
        private string GenerateFormattingModelXml(IEnumerable<FacilityPortalConfigurationsDto.FormattingTemplateDto> clinicalSummaryTemplates)
        {
            var xdocument = new XDocument();
            xdocument.Add(new XComment("Facility Portal Clinical Summary Formatting Options"));
            var collectionListXml = new XElement("CollectionList");
            foreach (var entry in clinicalSummaryTemplates)
            {
                var entryElem = new XElement("Entry");

                // The Guid is written in its default hyphenated form, which Guid.TryParse on the
                // read side accepts.
                entryElem.Add(new XElement("FormattingTemplateUid") { Value = entry.FormattingTemplateUid.ToString() });
                entryElem.Add(new XElement("Name") { Value = entry.Name });

                collectionListXml.Add(entryElem);
            }
            xdocument.Add(collectionListXml);

            return xdocument.ToString();
        }

        /// <summary>
        /// Same layout as the formatting model XML, but each Entry holds Uid and Name, the element
        /// names GetUsersAndUserGroups reads.
        /// </summary>
        private string GenerateUsersAndUserGroupsXml(IEnumerable<FacilityPortalConfigurationsDto.UserAndUserGroupDto> usersAndUserGroups)
        {
            var xdocument = new XDocument();
            xdocument.Add(new XComment("Facility Portal Message Routing"));
            var collectionListXml = new XElement("CollectionList");
            foreach (var entry in usersAndUserGroups)
            {
                var entryElem = new XElement("Entry");

                entryElem.Add(new XElement("Uid") { Value = entry.Uid.ToString() });
                entryElem.Add(new XElement("Name") { Value = entry.Name });

                collectionListXml.Add(entryElem);
            }
            xdocument.Add(collectionListXml);

            return xdocument.ToString();
        }

        /// <summary>
        /// Never produces a failure: each setting is read separately, and a missing row just leaves
        /// its field null. The DTO is returned through an implicit conversion to CommandResult.
        /// </summary>
        public CommandResult<FacilityPortalConfigurationsDto> GetFacilityPortalConfigurationDto(ObjectContext objectContext)
        {
            var result = new FacilityPortalConfigurationsDto
            {
                AllowedAttachmentExtensions = GetAllowedAtttachmentExtensions(objectContext),
                AttachmentNumberLimit = GetAttachmentNumberLimit(objectContext),
                AttachmentSizeLimit = GetAttachmentSizeLimit(objectContext),
                ClinicalSummaryTemplates = GetFormattingTemplate(objectContext),
                UsersAndUserGroups = GetUsersAndUserGroups(objectContext)
            };

            return result;
        }

        /// <summary>
        /// Returns null, not an empty sequence, when the row is missing or its XML is null or
        /// empty. Otherwise it parses the XML at once but returns a lazy query, so entries are
        /// filtered and projected only when the caller enumerates, and again on each enumeration.
        /// Malformed XML makes XDocument.Parse throw, and nothing here catches it.
        /// </summary>
        private IEnumerable<FacilityPortalConfigurationsDto.FormattingTemplateDto> GetFormattingTemplate(ObjectContext objectContext)
        {
            var productParameter = new ListProductParameterFactory(objectContext).FindObject(SystemGuid.ProductParameter_FacilityPortal_ClinicalSummaryFormattingModels);
            if (productParameter is null || productParameter.XMLValue is null)
            {
                return null;
            }
            if (productParameter.XMLValue == string.Empty)
            {
                return null;
            }

            // parsedId is shared by the Where and the final Select. LINQ streams one Entry at a
            // time, so the Select reads the Guid that the Where just parsed for that same entry. A
            // buffering step such as ToList or OrderBy placed between them would make every item
            // read the last parsed Guid.
            var parsedId = Guid.Empty;

            // Descendants finds Entry elements at any depth, and only the first uid and Name
            // inside each are used. Entries whose uid is missing, cannot be parsed or is
            // Guid.Empty are dropped, and a missing Name gives a null Name.
            return XDocument.Parse(productParameter.XMLValue).Descendants("Entry")
                .Select(entry => new { entry, uid = entry.Descendants("FormattingTemplateUid").FirstOrDefault() })
                .Select(a => new { a, name = a.entry.Descendants("Name").FirstOrDefault() })
                .Where(a => Guid.TryParse(a.a.uid?.Value, out parsedId) && parsedId != Guid.Empty)
                .Select(a => new FacilityPortalConfigurationsDto.FormattingTemplateDto
                {
                    FormattingTemplateUid = parsedId,
                    Name = a.name?.Value
                });
        }

        /// <summary>
        /// Parses the same way as GetFormattingTemplate but reads Uid instead of
        /// FormattingTemplateUid. It has the same null results, lazy evaluation and shared
        /// parsedId.
        /// </summary>
        private IEnumerable<FacilityPortalConfigurationsDto.UserAndUserGroupDto> GetUsersAndUserGroups(ObjectContext objectContext)
        {
            var productParameter = new ListProductParameterFactory(objectContext).FindObject(SystemGuid.ProductParameter_FacilityPortal_UserAndUserGroup);
            if (productParameter is null || productParameter.XMLValue is null)
            {
                return null;
            }
            if (productParameter.XMLValue == string.Empty)
            {
                return null;
            }

            var parsedId = Guid.Empty;
            return XDocument.Parse(productParameter.XMLValue).Descendants("Entry")
                .Select(entry => new { entry, uid = entry.Descendants("Uid").FirstOrDefault() })
                .Select(a => new { a, name = a.entry.Descendants("Name").FirstOrDefault() })
                .Where(a => Guid.TryParse(a.a.uid?.Value, out parsedId) && parsedId != Guid.Empty)
                .Select(a => new FacilityPortalConfigurationsDto.UserAndUserGroupDto
                {
                    Uid = parsedId,
                    Name = a.name?.Value
                });
        }

        /// <summary>
        /// The scalar getters look the row up with objectContext.GetObject rather than the factory.
        /// Each returns null when the row is missing and otherwise the stored value unchanged.
        /// </summary>
        private int? GetAttachmentSizeLimit(ObjectContext objectContext)
        {
            var productParam = objectContext.GetObject<ListProductParameter>(SystemGuid.ProductParameter_FacilityPortal_AttachmentSizeLimit);
            if (productParam is null)
            {
                return null;
            }

            return productParam.IntegerValueNull;
        }

        private string GetAllowedAtttachmentExtensions(ObjectContext objectContext)
        {
            var productParam = objectContext.GetObject<ListProductParameter>(SystemGuid.ProductParameter_FacilityPortal_AllowedAttachmentExtensions);
            if (productParam is null)
            {
                return null;
            }

            return productParam.StringValue;
        }

        private int? GetAttachmentNumberLimit(ObjectContext objectContext)
        {
            var productParam = objectContext.GetObject<ListProductParameter>(SystemGuid.ProductParameter_FacilityPortal_AttachmentNumberLimit);
            if (productParam is null)
            {
                return null;
            }

            return productParam.IntegerValueNull;
        }
    }
}
