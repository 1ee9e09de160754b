/*
 * Builds the prescription workflow queue for a set of authorized providers, grouped by patient.
 * GetRxWorkflowQueue stores the object context in a field, fetches filtered and sorted view rows,
 * and groups them by patient id. Each group becomes a header DTO holding its item DTOs, counts and
 * patient details. The patient lookup reads the stored context, so the public method has to set it
 * before any grouping runs. Groups come back oldest queued first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppService.Core.Models.RxWorkflow;
using AppService.Frameworks.Core.Mappers;
using AppService.Frameworks.Validation;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using Neo.Core.Qualifiers;
using cyviRix.FrameworkBO.Interfaces.RxWorkflow;

namespace cyviRix.FrameworkBO.RxWorkflow
{
    public class RxWorkflowService : IRxWorkflowService
    {
        private readonly IAutoTypeMapper<ViewRxWorkflowQueue2, RxWorkflowQueueDto> _rxWorkflowQueueMapper;
        private readonly IAutoTypeMapper<ViewRxWorkflowQueue2, RxWorkflowQueueItemDto> _rxWorkflowQueueItemMapper;

        /// <summary>
        /// Set on each GetRxWorkflowQueue call and read by GetPatientInformation for the person
        /// lookup; it stays null until the first call.
        /// </summary>
        protected ObjectContext _objectContext;

        public RxWorkflowService(IAutoTypeMapper<ViewRxWorkflowQueue2, RxWorkflowQueueDto> rxWorkflowQueueMapper, IAutoTypeMapper<ViewRxWorkflowQueue2, RxWorkflowQueueItemDto> rxWorkflowQueueItemMapper)
        {
            _rxWorkflowQueueMapper = rxWorkflowQueueMapper;
            _rxWorkflowQueueItemMapper = rxWorkflowQueueItemMapper;
        }

        public CommandResult<IList<RxWorkflowQueueDto>> GetRxWorkflowQueue(ObjectContext objectContext, IEnumerable<Guid> authorizedProviderIds, RxWorkflowQueueSearchDto searchDto)
        {
            // This must be assigned before grouping, because the patient lookup inside each group
            // reads the field rather than the parameter.
            _objectContext = objectContext;
            // Get Queued items from Queue based parameters passed in the searchDto
            var rxWorkflow = GetQueuedItems(objectContext, authorizedProviderIds, searchDto);

            return CommandResult.Success((IList<RxWorkflowQueueDto>)rxWorkflow.ToList());
        }

        private IList<RxWorkflowQueueDto> GetQueuedItems(ObjectContext objectContext, IEnumerable<Guid> authorizedProviderIds, RxWorkflowQueueSearchDto searchDto)
        {
            var orderedQueueItems = GetViewRxWorkflowQueueList(objectContext, authorizedProviderIds.ToList(), searchDto);

            // GroupBy keeps each patient's rows in fetched order and emits groups in order of
            // first appearance, so groups start out in patient name order.
            var groupedQueueItems = orderedQueueItems.GroupBy(x => x.PatientUid, //group by Patient
                    x => x,
                    (key, group) => CreateRxWorkflowQueueDtoGroup(key, group)); //create Group Dtos

            // OrderBy is stable, so two patients with the same oldest time keep the name order
            // from the query, which gives the secondary sort by name.
            return groupedQueueItems.OrderBy(x => x.OldestRxWorkflowQueuedDateTime).ToList(); //ordered by the oldest rx in the group then by patient name
        }

        /// <summary>
        /// Rows with an empty patient id are always excluded. The rest are limited to the
        /// authorized providers, optionally narrowed to given patients and queue kinds, and sorted
        /// by last name, first name, then queued time.
        /// </summary>
        private IEnumerable<ViewRxWorkflowQueue2> GetViewRxWorkflowQueueList(ObjectContext objectContext, List<Guid> authorizedProviderIds, RxWorkflowQueueSearchDto searchDto)
        {
            var VRWQ = new ViewRxWorkflowQueue2Factory(objectContext);
            var fetchSpecification = new FetchSpecification(VRWQ.EntityMap)
            {
                NoLock = true
            };

            var filterCondition = new FluentDynamicQualifier();
            filterCondition.AppendNotInCondition("PatientUid", Guid.Empty);

            // An empty or null provider list returns no rows, since no provider is authorized.
            if (authorizedProviderIds == null || !authorizedProviderIds.Any())
            {
                return new List<ViewRxWorkflowQueue2>();
            }
            filterCondition.AppendInCondition("ProviderUid", authorizedProviderIds);

            // No patient ids means all patients are included.
            if (searchDto.PatientIds != null && searchDto.PatientIds.Any())
            {
                filterCondition.AppendInCondition("PatientUid", searchDto.PatientIds);
            }

            // Each flag adds one queue kind. If no flag is set, no ForeignKeyIndex filter is added
            // and all kinds are returned. For example, unsent plus change messages gives an IN
            // over the Unsent and Change indices only.
            if (searchDto.ByUnsentPrescriptions || searchDto.ByRefillMessages || searchDto.ByChangeMessages)
            {
                var foreignKeyIndices = new List<int>();
                if (searchDto.ByUnsentPrescriptions)
                {
                    foreignKeyIndices.Add((int)RWQForeignKeyIndexEnum.Unsent);
                }
                if (searchDto.ByRefillMessages)
                {
                    foreignKeyIndices.Add((int)RWQForeignKeyIndexEnum.Refill);
                }
                if (searchDto.ByChangeMessages)
                {
                    foreignKeyIndices.Add((int)RWQForeignKeyIndexEnum.Change);
                }

                filterCondition.AppendInCondition("ForeignKeyIndex", foreignKeyIndices);
            }

            fetchSpecification.Qualifier = filterCondition.Qualifier;
            // The grouping relies on this order: a patient's items come out oldest first, so each
            // group's first item carries that patient's oldest queued time.
            var comparers = new List<PropertyComparer>
            {
                new PropertyComparer("PatientLastName", SortDirection.Ascending),
                new PropertyComparer("PatientFirstName", SortDirection.Ascending),
                new PropertyComparer("RxWorkflowQueuedDateTime", SortDirection.Ascending)
            };
            fetchSpecification.SortOrderings = comparers.ToArray();

            var viewObjectCollection = VRWQ.Find(fetchSpecification);
            return viewObjectCollection.ToList();
        }

        /// <summary>
        /// Uses the same fetch and sort as the provider query but selects rows by their own Uid.
        /// With a null or empty list, no Uid filter is added, so every row with a real patient id
        /// is returned, with no provider restriction.
        /// </summary>
        private IEnumerable<ViewRxWorkflowQueue2> GetViewRxWorkflowQueueListByQueueItemUids(ObjectContext objectContext, List<Guid> updatedQueueItemUids)
        {
            var VRWQ = new ViewRxWorkflowQueue2Factory(objectContext);
            var fetchSpecification = new FetchSpecification(VRWQ.EntityMap)
            {
                NoLock = true
            };
            var filterCondition = new FluentDynamicQualifier();
            filterCondition.AppendNotInCondition("PatientUid", Guid.Empty);

            if (updatedQueueItemUids != null && updatedQueueItemUids.Any())
            {
                filterCondition.AppendInCondition("Uid", updatedQueueItemUids);
            }

            fetchSpecification.Qualifier = filterCondition.Qualifier;
            var comparers = new List<PropertyComparer>
            {
                new PropertyComparer("PatientLastName", SortDirection.Ascending),
                new PropertyComparer("PatientFirstName", SortDirection.Ascending),
                new PropertyComparer("RxWorkflowQueuedDateTime", SortDirection.Ascending)
            };
            fetchSpecification.SortOrderings = comparers.ToArray();

            var viewObjectCollection = VRWQ.Find(fetchSpecification);
            return viewObjectCollection.ToList();
        }

        /// <summary>
        /// The first row supplies the patient-level fields, and every row becomes an item. The
        /// counts, oldest time, EPCS flag and patient details are then derived from the items.
        /// </summary>
        private RxWorkflowQueueDto CreateRxWorkflowQueueDtoGroup(Guid key, IEnumerable<ViewRxWorkflowQueue2> group)
        {
            // GroupBy never yields an empty group, so the first row is not null and item index 0
            // below always exists.
            var queueItems = group.ToList();
            var queuedViewPatient = queueItems.FirstOrDefault();
            var groupedRxWorkflowQueueDto = _rxWorkflowQueueMapper.Map(queuedViewPatient);
            foreach (var item in queueItems)
            {
                var queueItem = _rxWorkflowQueueItemMapper.Map(item);
                // The header map ignores RxWorkflowQueueItems, so this Add depends on the DTO
                // creating that list itself.
                groupedRxWorkflowQueueDto.RxWorkflowQueueItems.Add(queueItem);
            }

            // Example: three items, two of them ready, give TotalNumberOfPrescriptions 3 and
            // TotalNumberOfPrescriptionsReadyToPrescribe 2.
            groupedRxWorkflowQueueDto.TotalNumberOfPrescriptions = groupedRxWorkflowQueueDto.RxWorkflowQueueItems.Count;
            var totalReadyToPrescribeItems = 0;
            foreach (var item in groupedRxWorkflowQueueDto.RxWorkflowQueueItems)
            {
                if (item.IsReadyToPrescribe)
                {
                    totalReadyToPrescribeItems = totalReadyToPrescribeItems + 1;
                }
            }
            groupedRxWorkflowQueueDto.TotalNumberOfPrescriptionsReadyToPrescribe = totalReadyToPrescribeItems;
            // This depends on the query sort placing the patient's earliest queued item first.
            groupedRxWorkflowQueueDto.OldestRxWorkflowQueuedDateTime = groupedRxWorkflowQueueDto.RxWorkflowQueueItems[0].RxWorkflowQueuedDateTime;
            // True as soon as any one item is EPCS.
            groupedRxWorkflowQueueDto.ContainsEPCSItems = groupedRxWorkflowQueueDto.RxWorkflowQueueItems.Find(x => x.IsEPCS) != null;
            string patientAge = string.Empty;
            string patientDisplayName = string.Empty;
            // Without a patient id, the age and display name stay empty strings.
            if (groupedRxWorkflowQueueDto.PatientId.HasValue)
            {
                GetPatientInformation(groupedRxWorkflowQueueDto.PatientId.Value, ref patientAge, ref patientDisplayName);
            }

            groupedRxWorkflowQueueDto.PatientAge = patientAge;
            groupedRxWorkflowQueueDto.PatientDisplayName = patientDisplayName;
            return groupedRxWorkflowQueueDto;
        }

        /// <summary>
        /// Resets both outputs to empty strings, then fills them from the person found through the
        /// stored context. When no person matches, they stay empty.
        /// </summary>
        private void GetPatientInformation(Guid patientId, ref string patientAge, ref string patientDisplayName)
        {
            if (patientDisplayName == null)
            {
                throw new ArgumentNullException(nameof(patientDisplayName));
            }
            if (patientDisplayName == null)
            {
                throw new ArgumentNullException(nameof(patientDisplayName));
            }
            patientAge = string.Empty;
            patientDisplayName = string.Empty;
            var person = new PersonFactory(_objectContext).FindObject(patientId);
            if (person == null)
            {
                return;
            }
            // The display name is the person's FullName, with the suffix appended after a space
            // when one is present; for example, suffix "Jr" turns FullName into "FullName Jr".
            patientAge = person.Age;
            var lastName = person.FullName;
            patientDisplayName = lastName;
            if (!string.IsNullOrEmpty(person.Suffix))
            {
                patientDisplayName = $"{patientDisplayName} {person.Suffix}";
            }
        }
    }
}
