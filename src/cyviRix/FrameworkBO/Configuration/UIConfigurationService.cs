/*
 * Loads, saves and lists UI configuration rows and the per-person links that record which
 * configurations a user has. Two mappers move data: one copies a DTO onto a row for saves, and the
 * other builds every DTO that is returned. Each write method makes its changes in the
 * ObjectContext passed in and commits them with one SaveChanges call. GetAllConfigs goes through
 * GetUIConfigurationList, which filters by data type, the inactive flag and, optionally, name.
 */
using AppService.Core.Models.Configuration;
using AppService.Frameworks.Core.Mappers;
using AppService.Frameworks.Validation;
using cyviRix.Framework.Context;
using cyviRix.FrameworkBO.Interfaces.Configuration;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using Neo.Core.Qualifiers;
using Neo.Extensions;
using Neo.Framework;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace cyviRix.FrameworkBO.Configuration
{
    public class UIConfigurationService : cyviRix.FrameworkBO.Interfaces.Configuration.IUIConfigurationService
    {
        /// <summary>
        /// Copies DTO values onto an existing row in Save or a new row in SaveAs.
        /// </summary>
        private readonly IAutoTypeMapper<UIConfigurationDto, ListUIConfiguration> _listUiConfigurationMapper;
        private readonly IAutoTypeMapper<ListUIConfiguration, UIConfigurationDto> _uiConfigurationMapper;

        public UIConfigurationService(
            IAutoTypeMapper<UIConfigurationDto, ListUIConfiguration> listUiConfigurationMapper,
            IAutoTypeMapper<ListUIConfiguration, UIConfigurationDto> uiConfigurationMapper)
        {
            _listUiConfigurationMapper = listUiConfigurationMapper;
            _uiConfigurationMapper = uiConfigurationMapper;
        }

        /// <summary>
        /// A missing row still gives a success result, carrying a new empty DTO rather than a
        /// failure.
        /// </summary>
        public CommandResult<UIConfigurationDto> GetConfig(ObjectContext objectContext, Guid configId)
        {
            ListUIConfiguration row = objectContext.GetObject<ListUIConfiguration>(configId);
            UIConfigurationDto config = new UIConfigurationDto();
            if (row != null)
            {
                config = _uiConfigurationMapper.Map(row);
            }
            return CommandResult.Success(config);
        }
        

        /// <summary>
        /// Any exception becomes a failure result whose message holds the full exception text.
        /// </summary>
        public CommandResult<IList<UIConfigurationDto>> GetAllConfigs(ObjectContext objectContext, string dataTypeId)
        {
            try
            {
                IList<UIConfigurationDto> objectList = GetUIConfigurationList(objectContext, dataTypeId);
                return CommandResult.Success(objectList);
            }
            catch (Exception ex)
            {
                return CommandResult.Failure<IList<UIConfigurationDto>>("There was an error loading the UI configurations: " + ex?.ToString()); ;
            }
        }

        public CommandResult<IList<UIConfigurationDto>> GetUserList(CurrentUserDto user, ObjectContext objectContext)
        {
            var objectList = new List<UIConfigurationDto>();

            // Rows come from the query named LoadListUIConfiguration, with the user's uid passed
            // as a string for @personUid. Each returned object is cast to ListUIConfiguration in
            // the loop.
            var records = objectContext.GetObjects("LoadListUIConfiguration", "@personUid", user.UserUid.ToString());
            foreach (ListUIConfiguration record in records)
            {
                objectList.Add(_uiConfigurationMapper.Map(record));
            }

            return CommandResult.Success((IList<UIConfigurationDto>)objectList);
        }

        /// <summary>
        /// Returns the incoming DTO unchanged; its only effect is on the stored links.
        /// </summary>
        public CommandResult<RelPersonUIConfigurationUpdateDto> UpdateUserList(
            CurrentUserDto user,
            ObjectContext objectContext,
            RelPersonUIConfigurationUpdateDto dto)
        {
            var result = dto;

            // get all the features for this person
            var qual = new FluentDynamicQualifier();
            qual.AppendCondition("PersonUid", user.UserUid);
            var fs = new FetchSpecification(typeof(RelPersonUIConfiguration))
            {
                Qualifier = qual.Qualifier,
            };
            IEntityObjectList<RelPersonUIConfiguration> rows = objectContext.GetObjects<RelPersonUIConfiguration>(fs);

            // delete all items which were not saved from the dto
            if (dto.itemsToRemove != null)
            {
                foreach (Guid itemUid in dto.itemsToRemove)
                {
                    // Each id is matched against the user's links fetched above, and an id with no
                    // link is ignored.
                    RelPersonUIConfiguration row = rows.FindFirst("UIConfigurationUid = {0}", itemUid);
                    if (row != null)
                    {
                        row.Delete();
                    }
                }
            }

            // add a new record from the dto
            if (dto.itemToAdd != Guid.Empty)
            {
                // Guid.Empty means there is nothing to add. Checking for the existing person and
                // configuration pair means that re-adding an id that is already linked still
                // leaves a single link row.
                RelPersonUIConfiguration row = new RelPersonUIConfigurationFactory(objectContext).FindFirst("PersonUid = {0} AND UIConfigurationUid = {1}", user.UserUid, dto.itemToAdd);
                if (row == null)
                {
                    RelPersonUIConfiguration newRow = new RelPersonUIConfigurationFactory(objectContext).CreateObject();
                    newRow.PersonUid = user.UserUid;
                    newRow.UIConfigurationUid = dto.itemToAdd;
                }
            }

            objectContext.SaveChanges();

            return CommandResult.Success(result);

        }

        public CommandResult<UIConfigurationDto> Save(ObjectContext objectContext, UIConfigurationDto uiConfig)
        {
            UIConfigurationDto result = new UIConfigurationDto();
            ListUIConfiguration row = objectContext.GetObject<ListUIConfiguration>(uiConfig.Pk);
            if (row == null) {

                return CommandResult.Failure < UIConfigurationDto > ( "UI Configuration Pk is invalid");
            }
            // If the stored LastModifiedDate differs from the one the caller sent, the save is
            // refused before anything is changed.
            if (row.LastModifiedDate != uiConfig.LastModifiedDate)
            {
                return CommandResult.Failure<UIConfigurationDto>("UI Configuration has been changed by another user.");

            }
            _listUiConfigurationMapper.Map(uiConfig, row);

            // The result is mapped from the row after the DTO values are copied on and before
            // SaveChanges runs.
            result = _uiConfigurationMapper.Map(row);
            objectContext.SaveChanges();

            return CommandResult.Success(result);

        }

        /// <summary>
        /// Creates a configuration only when no row has exactly this name. An existing name returns
        /// a failure before anything is created.
        /// </summary>
        public CommandResult<UIConfigurationDto> SaveAs(CurrentUserDto user, ObjectContext objectContext, UIConfigurationDto uiConfig)
        {            
            UIConfigurationDto result = new UIConfigurationDto();
            var qual = new FluentDynamicQualifier();
            qual.AppendCondition("Name", uiConfig.Name);

            FetchSpecification fs = new FetchSpecification(typeof(ListUIConfiguration))
            {
                Qualifier = qual.Qualifier
            };
            ListUIConfiguration row = objectContext.GetObject<ListUIConfiguration>(fs);
            if (row != null)
            {
                return CommandResult.Failure<UIConfigurationDto>("Name already exists.");
            }

            ListUIConfiguration newRow = objectContext.CreateObject<ListUIConfiguration>();
            // The new uid goes into the DTO first because the mapper copies Pk onto
            // UIConfigurationUid. Otherwise the DTO's old Pk would overwrite the generated key.
            uiConfig.Pk = newRow.UIConfigurationUid;
            _listUiConfigurationMapper.Map(uiConfig, newRow);

            result = _uiConfigurationMapper.Map(newRow);


            objectContext.SaveChanges();

            return CommandResult.Success(result);
        }


        /// <summary>
        /// Returns the list of UI configurations filtered by the dataTypeId and config name passed in
        /// </summary>
        /// <param name="objectContext"></param>
        /// <param name="dataTypeId"></param>
        /// <param name="configname"></param>
        /// <returns></returns>
        public IList<UIConfigurationDto> GetUIConfigurationList(ObjectContext objectContext, string dataTypeId, string configname = null)
        {
            List<UIConfigurationDto> dtoList = new List<UIConfigurationDto>();
            int uiConfigId = 0;

            // Compared without regard to letter case: "fnd" or "FND" selects 1 and "PRE" selects
            // 0. A blank value or any other value also leaves 0.
            if (!string.IsNullOrWhiteSpace(dataTypeId))
            {
                switch (dataTypeId.ToUpper())
                {
                    case "PRE":

                        uiConfigId = 0;
                        break;

                    case "FND":

                        uiConfigId = 1;
                        break;

                    default:
                        // do nothing
                        break;
                }
            }

            var qual = new FluentDynamicQualifier();
            qual.AppendCondition("Inactive", false);
            qual.AppendCondition("DataTypeId", uiConfigId);
            // The name filter is a like condition and is added only when configname has non-blank
            // text.
            if (!string.IsNullOrWhiteSpace(configname))
            {
                qual.AppendConditionLike("Name", configname);
            }

            FetchSpecification fs = new FetchSpecification(typeof(ListUIConfiguration))
            {
                Qualifier = qual.Qualifier
            };
            IEntityObjectList<ListUIConfiguration> data = objectContext.GetObjects<ListUIConfiguration>(fs);

            // Sorting happens before mapping, so the returned list is in name order.
            data.Sort("Name");

            foreach (var row in data)
            {
                UIConfigurationDto dto = _uiConfigurationMapper.Map(row);
                dtoList.Add(dto);
            }


            return dtoList;

        }
    }



}
