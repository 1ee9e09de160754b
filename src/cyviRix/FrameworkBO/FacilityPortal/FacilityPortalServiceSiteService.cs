/*
 * Links a person to a service site for portal access, and removes those links again. CreateAccount
 * checks the person, their web record with portal access, and the site. It then creates a
 * site-person link and, through AddUserToUserGroup, a membership in the site's user group. The
 * group and its link row are created the first time a site is used. DeleteServiceSiteUserGroup
 * first checks that a group exists and that no message user or patient still points at it. It then
 * deletes the members, the group, its site link and every site-person link for the site, all
 * through the ObjectContext passed in.
 */
using AppService.Core.Models.FacilityPortal;
using AppService.Frameworks.Validation;
using Neo.Core;
using Neo.Extensions;
using System;
using System.Collections.Generic;

namespace cyviRix.FrameworkBO.FacilityPortal
{
    public class FacilityPortalServiceSiteService : Interfaces.FacilityPortal.IFacilityPortalServiceSiteService
    {
        /// <summary>
        /// Checks run in order and the first failure returns: the person must exist and not be
        /// inactive, must have a PersonWeb row with portal access, and the site must exist and not
        /// be inactive. On success the result carries Success, both ids and the user group the
        /// person joined.
        /// </summary>
        public CommandResult<CreateServiceSiteAccountDto> CreateAccount(ObjectContext oc, Guid personId, Guid serviceSiteId)
        {
            var person = new Prm.BusinessObject.PersonFactory(oc).FindObject(personId);
            if (person is null || person.Inactive == true)
            {
                return CommandResult.Failure<CreateServiceSiteAccountDto>("Invalid person id personId");
            }

            // The PersonWeb row is looked up by personId itself, so it shares its key with the
            // Person.
            var personWeb = new Prm.BusinessObject.PersonWebFactory(oc).FindObject(personId);
            if (personWeb is null)
            {
                return CommandResult.Failure<CreateServiceSiteAccountDto>($"PersonWeb does not exist for {person.FullName}");
            }

            // This compares with false rather than negating, so if the property is nullable a null
            // value passes the check.
            if (personWeb.FacilityPortalWebAccess == false)
            {
                return CommandResult.Failure<CreateServiceSiteAccountDto>($"{person.FullName} is not a Facility Portal user");
            }

            var serviceSite = new Prm.BusinessObject.ListServiceSiteFactory(oc).FindObject(serviceSiteId);
            if (serviceSite is null || serviceSite.Inactive == true)
            {
                return CommandResult.Failure<CreateServiceSiteAccountDto>("Invalid service site id serviceSiteId");
            }

            // The site-person link is only created and filled in on oc here, and the same holds
            // for the group objects made in AddUserToUserGroup.
            var serviceSitePersonWeb = new Prm.BusinessObject.RelServiceSitePersonWebFactory(oc).CreateObject();
            serviceSitePersonWeb.ServiceSiteUid = serviceSiteId;
            serviceSitePersonWeb.PersonUid = personId;

            // Called only after every check has passed, so a rejected request never creates a
            // group or a membership.
            var userGroupUid = AddUserToUserGroup(oc, personId, serviceSite);

            return new CreateServiceSiteAccountDto { Success = true, PersonId = personId, ServiceSiteId = serviceSiteId, UserGroupId = userGroupUid };
        }

        /// <summary>
        /// Finds the site's user group through the RelServiceSiteUserGroup link keyed by
        /// ServiceSiteUid. When no link exists, it creates a group named after the site plus a link
        /// row pointing at it. In both cases it adds a UserGroupMember row for personId and returns
        /// the group's UserGroupUid.
        /// </summary>
        private Guid AddUserToUserGroup(ObjectContext oc, Guid personId, Prm.BusinessObject.ListServiceSite serviceSite)
        {
            Prm.BusinessObject.ListUserGroup userGroup = null;
            // FindFirst takes the first matching link, so if a site had several, only one group
            // would be used.
            var serviceSiteUserGroup = new Prm.BusinessObject.RelServiceSiteUserGroupFactory(oc).FindFirst("ServiceSiteUid = {0}", serviceSite.ServiceSiteUid);
            if (serviceSiteUserGroup is null)
            {
                userGroup = new Prm.BusinessObject.ListUserGroupFactory(oc).CreateObject();
                userGroup.ExternalID = null;
                userGroup.Inactive = false;
                // Example: a site named North Wing gets a group named North Wing with the notes
                // "User group for facility North Wing".
                userGroup.Name = serviceSite.Name;
                userGroup.Notes = $"User group for facility {serviceSite.Name}";
                userGroup.UserDefined = 1;

                serviceSiteUserGroup = new Prm.BusinessObject.RelServiceSiteUserGroupFactory(oc).CreateObject();
                serviceSiteUserGroup.ServiceSiteUid = serviceSite.ServiceSiteUid;
                // The link reads UserGroupUid from the group object just created, so it has to
                // follow the group's creation.
                serviceSiteUserGroup.UserGroupUid = userGroup.UserGroupUid;
                serviceSiteUserGroup.Inactive = false;
            }
            else
            {
                userGroup = new Prm.BusinessObject.ListUserGroupFactory(oc).FindObject(serviceSiteUserGroup.UserGroupUid);
            }

            // A membership row is added in both branches, whether the group is new or was found.
            var userGroupMember = new Prm.BusinessObject.UserGroupMemberFactory(oc).CreateObject();
            userGroupMember.UserGroupUid = userGroup.UserGroupUid;
            userGroupMember.MemberUserUid = personId;
            userGroupMember.MemberUserGroupUid = Guid.Empty;
            userGroupMember.UserDefined = 1;

            return userGroup.UserGroupUid;
        }

        /// <summary>
        /// Returns success without deleting anything when the site has no user group link.
        /// Otherwise the CanDelete check must pass first. Any exception during the deletions
        /// becomes a failure that carries every message in the exception chain.
        /// </summary>
        public CommandResult<string> DeleteServiceSiteUserGroup(ObjectContext oc, Guid serviceSiteId)
        {
            var userGroupExists = DoesServiceSiteUserGroupExist(oc, serviceSiteId);
            if (userGroupExists.IsSuccess)
            {
                var canDeleteServiceSiteUserGroup = CanDeleteServiceSiteUserGroup(oc, serviceSiteId);
                if (!canDeleteServiceSiteUserGroup.IsSuccess)
                {
                    return canDeleteServiceSiteUserGroup;
                }

                // Declared outside the try so the catch can name the site; if the failure comes
                // before the name is read, the message shows it blank.
                var serviceSiteName = String.Empty;
                try
                {
                    var serviceSiteUserGroupFetchSpec = new FetchSpecification<Prm.BusinessObject.RelServiceSiteUserGroup>(oc)
                    {
                        Qualifier = Qualifier.Format("ServiceSiteUid={0}", serviceSiteId),
                        Spans = new string[] { "ListServiceSite", "ServiceSite.RelServiceSitePersonWeb", "ListUserGroup", "UserGroup.UserGroupMember" }
                    };
                    var serviceSiteUserGroup = serviceSiteUserGroupFetchSpec.GetObject();
                    // A missing row here counts as success, the same as a missing group at the
                    // start.
                    if (serviceSiteUserGroup is null)
                    {
                        return CommandResult.Success<string>("Success");
                    }

                    // Deletion order is group members, then the group, then the site-group link,
                    // then the site-person links.
                    var userGroupId = serviceSiteUserGroup.UserGroupUid;
                    serviceSiteName = serviceSiteUserGroup.ServiceSite.Name;

                    var userGroupMemberFetchSpec = new FetchSpecification<Prm.BusinessObject.UserGroupMember>(oc)
                    {
                        Qualifier = Qualifier.Format("UserGroupUid={0}", userGroupId)
                    };
                    var userGroupMembers = userGroupMemberFetchSpec.GetObjects();
                    foreach (var userGroupMember in userGroupMembers)
                    {
                        userGroupMember.Delete();
                    }

                    var userGroup = serviceSiteUserGroup.UserGroup;
                    userGroup.Delete();

                    serviceSiteUserGroup.Delete();

                    // Site-person links are removed for the whole site, so every person linked to
                    // it loses the link, not only the group's members.
                    var servicesitepersonwebFetchSpec = new FetchSpecification<Prm.BusinessObject.RelServiceSitePersonWeb>(oc)
                    {
                        Qualifier = Qualifier.Format("ServiceSiteUid={0}", serviceSiteId)
                    };
                    var servicesitepersonweb = servicesitepersonwebFetchSpec.GetObjects();
                    foreach (var servicesitepersonwebEntry in servicesitepersonweb)
                    {
                        servicesitepersonwebEntry.Delete();
                    }
                }
                catch (Exception e)
                {
                    var errorMessage = $"Cannot delete user group associated with service site '{serviceSiteName}.'";

                    var results = new List<ValidationResult>
                    {
                        new ValidationResult(errorMessage)
                    };
                    // Walks the InnerException chain. An exception with one inner exception gives
                    // three results: the summary message plus both exception messages.
                    while (e is not null)
                    {
                        results.Add(new ValidationResult(e.Message));
                        e = e.InnerException;
                    }

                    var validationResults = new ValidationResults(results);

                    return CommandResult.Failure<string>(validationResults, errorMessage);
                }
            }

            return CommandResult.Success<string>("Success");
        }

        /// <summary>
        /// The caller reads only IsSuccess; the success text includes the site name, read through
        /// the link's ServiceSite.
        /// </summary>
        private CommandResult<string> DoesServiceSiteUserGroupExist(ObjectContext oc, Guid serviceSiteId)
        {
            var serviceSiteUserGroupFactory = new Prm.BusinessObject.RelServiceSiteUserGroupFactory(oc);
            var serviceSiteUserGroup = serviceSiteUserGroupFactory.FindFirst("ServiceSiteUid={0}", serviceSiteId);
            if (serviceSiteUserGroup is not null)
            {
                return CommandResult.Success($"A user group exists for the service site '{serviceSiteUserGroup.ServiceSite.Name}.'");
            }

            return CommandResult.Failure<string>($"Service site user group does not exist.");
        }

        /// <summary>
        /// Deletion is blocked when a MessageUser row references the site's user group or a Patient
        /// row references the site. The message check runs first, so it is the one reported when
        /// both apply. With no link row there is nothing to check and the result is success.
        /// </summary>
        private CommandResult<string> CanDeleteServiceSiteUserGroup(ObjectContext oc, Guid serviceSiteId)
        {
            var serviceSiteUserGroupFactory = new Prm.BusinessObject.RelServiceSiteUserGroupFactory(oc);
            var serviceSiteUserGroup = serviceSiteUserGroupFactory.FindFirst("ServiceSiteUid={0}", serviceSiteId);
            if (serviceSiteUserGroup is null)
            {
                return CommandResult.Success("Can delete service site user group.");
            }

            var messageUserFactory = new Prm.BusinessObject.MessageUserFactory(oc);
            var messageUser = messageUserFactory.FindFirst("UserGroupUid={0}", serviceSiteUserGroup.UserGroupUid);
            if (messageUser is not null)
            {
                return CommandResult.Failure<string>($"A message exists for this service site user group.");
            }

            var patientFactory = new Prm.BusinessObject.PatientFactory(oc);
            var patient = patientFactory.FindFirst("ServiceSiteUid={0}", serviceSiteId);
            if (patient is not null)
            {
                return CommandResult.Failure<string>($"A patient is associated to this service site.");
            }

            return CommandResult.Success("Can delete service site user group.");
        }
    }
}
