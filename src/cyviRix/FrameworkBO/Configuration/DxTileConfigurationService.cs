/*
 * Reads and saves tile configuration rows together with their links to observation items. Each
 * read maps a ListDxTileConfiguration row to a DTO and then queries
 * RelObservationItemDxTileConfiguration rows by the configuration uid to fill the DTO's
 * observationItemIds. SaveConfig works the other way. It creates or updates the configuration row,
 * brings the link rows in line with the DTO's id list, and commits everything with one SaveChanges
 * call on the ObjectContext passed in.
 */
using System.Collections.Generic;
using cyviRix.Framework.Context;
using System;
using cyviRix.Prm.BusinessObject;
using AppService.Frameworks.Core.Mappers;
using Newtonsoft.Json.Linq;
using Neo;
using System.Linq;
using Neo.Core;
using Neo.Core.Qualifiers;
using Neo.Extensions;
using AppService.Frameworks.Validation;
using AppService.Core.Models.Configuration;

namespace cyviRix.FrameworkBO.Configuration
{
    public class DxTileConfigurationService : cyviRix.FrameworkBO.Interfaces.Configuration.IDxTileConfigurationService
    {

        /// <summary>
        /// Converts a configuration row to its DTO and is used by both read methods.
        /// </summary>
        private readonly IAutoTypeMapper<ListDxTileConfiguration, DxTileConfigurationDto> _dxTileConfigurationMapper;

        public DxTileConfigurationService(
            IAutoTypeMapper<ListDxTileConfiguration, DxTileConfigurationDto> dxTileConfigurationMapper)
        {
            _dxTileConfigurationMapper = dxTileConfigurationMapper;
        }

        /// <summary>
        /// Results keep the order of configIds. An id with no matching row is skipped rather than
        /// returned as an empty DTO, so the list can be shorter than the input. One relation query
        /// runs for each row found.
        /// </summary>
        public CommandResult<IList<DxTileConfigurationDto>> GetConfigs(ObjectContext objectContext, IEnumerable<Guid> configIds)
        {
            List<DxTileConfigurationDto> dtos = new List<DxTileConfigurationDto>();

            foreach (Guid id in configIds)
            {
                ListDxTileConfiguration row = objectContext.GetObject<ListDxTileConfiguration>(id);
                DxTileConfigurationDto dto = new DxTileConfigurationDto();
                if (row != null)
                {
                    dto = _dxTileConfigurationMapper.Map(row);
                    var qual = new FluentDynamicQualifier();
                    qual.AppendCondition("DxTileConfigurationUid", id);
                    FetchSpecification fs = new FetchSpecification(typeof(RelObservationItemDxTileConfiguration))
                    {
                        Qualifier = qual.Qualifier
                    };
                    IEntityObjectList<RelObservationItemDxTileConfiguration> rel = objectContext.GetObjects<RelObservationItemDxTileConfiguration>(fs);
                    if (rel != null)
                    {
                        // When the relation query returns null, observationItemIds keeps whatever
                        // value the mapper gave it.
                        dto.observationItemIds = rel.Select(r => r.ObservationItemUid).ToList();
                    }
                    dtos.Add(dto);
                }
            }
            return CommandResult.Success((IList<DxTileConfigurationDto>)dtos);
        }
        /// <summary>
        /// Uses a qualifier with no conditions appended, so inactive rows come back as well. Each
        /// row costs one extra relation query to fill its item ids.
        /// </summary>
        public CommandResult<IList<DxTileConfigurationDto>> GetAllConfigs(ObjectContext objectContext)
        {
            List<DxTileConfigurationDto> dtos = new List<DxTileConfigurationDto>();
            var qual = new FluentDynamicQualifier();
            FetchSpecification fs = new FetchSpecification(typeof(ListDxTileConfiguration))
            {
                Qualifier = qual.Qualifier
            };
            IEntityObjectList<ListDxTileConfiguration> rows = objectContext.GetObjects<ListDxTileConfiguration>(fs);
            

            if (rows != null)
            {

                foreach (ListDxTileConfiguration row in rows)
                {
                    DxTileConfigurationDto dto = _dxTileConfigurationMapper.Map(row);
                    var qual2 = new FluentDynamicQualifier();
                    qual2.AppendCondition("DxTileConfigurationUid", row.DxTileConfigurationUid);

                    FetchSpecification fs2 = new FetchSpecification(typeof(RelObservationItemDxTileConfiguration))
                    {
                        Qualifier = qual2.Qualifier
                    };
                    IEntityObjectList<RelObservationItemDxTileConfiguration> rel = objectContext.GetObjects<RelObservationItemDxTileConfiguration>(fs2);
                    if (rel != null)
                    {
                        dto.observationItemIds = rel.Select(r => r.ObservationItemUid).ToList();
                    }

                    dtos.Add(dto);
                }


            }

            return CommandResult.Success((IList<DxTileConfigurationDto>)dtos);
        }

        /// <summary>
        /// Works as an upsert keyed by configDto.Pk. It returns the DTO it was given, whose Pk is
        /// set to the generated uid when a new row was created.
        /// </summary>
        public CommandResult<DxTileConfigurationDto> SaveConfig(ObjectContext objectContext, DxTileConfigurationDto configDto)
        {
            ListDxTileConfiguration row = objectContext.GetObject < ListDxTileConfiguration >(configDto.Pk);
            if (row == null)
            {
                row = objectContext.CreateObject<ListDxTileConfiguration>();
                // The new uid is written back to the DTO so that the link rows below and the
                // returned DTO refer to the created row.
                configDto.Pk = row.DxTileConfigurationUid;

            }
            if (row != null)
            {
                row.DefaultState = configDto.DefaultState;
                row.DefaultWidth = configDto.DefaultWidth;
                row.DisplayByDefault = configDto.DisplayByDefault;
                row.Inactive = configDto.Inactive;
                row.Range = configDto.Range;
                row.Name = configDto.Name;
                row.AutoSyncDxs = configDto.AutoSyncDxs;
                var qual = new FluentDynamicQualifier();
                qual.AppendCondition("DxTileConfigurationUid", configDto.Pk);
                FetchSpecification fs = new FetchSpecification(typeof(RelObservationItemDxTileConfiguration)) { Qualifier = qual.Qualifier };
                IEntityObjectList<RelObservationItemDxTileConfiguration> rel = objectContext.GetObjects<RelObservationItemDxTileConfiguration>(fs);
                // When links already exist, the id list is the full desired set: links to items
                // missing from it are deleted, and items with no link yet get one. For example,
                // links {A, B} with ids {B, C} delete A, keep B and create C.
                if (rel != null && rel.Count > 0)
                {
                    foreach (RelObservationItemDxTileConfiguration r in rel)
                    {
                        if (!configDto.observationItemIds.Contains(r.ObservationItemUid))
                        {
                            r.Delete();
                        }
                    }
                    foreach (Guid itemUid in configDto.observationItemIds)
                    {
                        // Searches the fetched links in rel for this item, and only an item
                        // without a link gets a new row.
                        RelObservationItemDxTileConfiguration relRow = rel.FindFirst("ObservationItemUid = {0}", itemUid);
                        if (relRow == null)
                        {
                            RelObservationItemDxTileConfiguration newRelRow = objectContext.CreateObject<RelObservationItemDxTileConfiguration>();
                            newRelRow.DxTileConfigurationUid = configDto.Pk;
                            newRelRow.ObservationItemUid = itemUid;
                        }
                    }

                }
                else
                {
                    //inserting new
                    foreach (Guid itemUid in configDto.observationItemIds)
                    {
                        RelObservationItemDxTileConfiguration newRelRow = objectContext.CreateObject<RelObservationItemDxTileConfiguration>();
                        newRelRow.DxTileConfigurationUid = configDto.Pk;
                        newRelRow.ObservationItemUid = itemUid;
                    }
                }

            }
            // Deletions, field changes and new link rows are all committed by this single call.
            objectContext.SaveChanges();

            return CommandResult.Success(configDto);
        }



    }

}
