/*
 * Looks up default PE description rows from ViewFindPEDescription for one template, narrowed by
 * optional age group, gender, parent system and system, and filtered through database functions
 * that apply clinic-center and provider overrides. GetPEDefaults opens its own object context,
 * builds a DynamicQualifier, runs the fetch inside a performance trace and wraps the rows in an
 * EntityObjectSerializer. On success the context goes to the serializer through
 * DisposeAfterSerialize; on an exception it is disposed here and the exception rethrown.
 */
using System;

using cyviRix.Prm.BusinessObject;
using cyviRix.Framework.Context;
using Neo.Core.Qualifiers;
using Neo.Core;

namespace FrameworkBO.FNC
{
    public class PEUtilities
    {
        protected Neo.Core.ObjectContext objectContext;

        public PEUtilities()
        { }

        /// <summary>
        /// Passing Guid.Empty for ageGroupUid, genderUid, peParentSystemUid or peSystemUid drops
        /// that filter, but peTemplateUid is always added as a condition, even when empty.
        /// </summary>
        public Neo.Framework.EntityObjectSerializer GetPEDefaults(DBContext dbContext, Guid genderUid, Guid ageGroupUid, Guid clinicCenterUid, Guid providerUid, Guid peTemplateUid, Guid peParentSystemUid, Guid peSystemUid)
        {
            ObjectContext objectContext = dbContext.GetObjectContext("GetPEDefaults", true);

            try
            {

                objectContext.ExtendedProperties.Add("ClinicCenterUid", clinicCenterUid);
                objectContext.ExtendedProperties.Add("ProviderUid", providerUid);

                DynamicQualifier qualifier = new DynamicQualifier();

                // Rows qualify when their AgeGroupUid equals the requested one or is empty, so
                // rows with no age group are kept alongside age-specific ones.
                if (ageGroupUid != Guid.Empty)
                {
                    qualifier.BeginGroupCondition(DynamicQualifier.ConjunctorType.OR);
                    qualifier.AppendCondition("AgeGroupUid", ageGroupUid);
                    qualifier.AppendCondition("AgeGroupUid", Guid.Empty);
                    qualifier.EndGroupCondition();
                }

                // Same either-or grouping for gender: the given gender or an empty GenderUid.
                if (genderUid != Guid.Empty)
                {
                    qualifier.BeginGroupCondition(DynamicQualifier.ConjunctorType.OR);
                    qualifier.AppendCondition("GenderUid", genderUid);
                    qualifier.AppendCondition("GenderUid", Guid.Empty);
                    qualifier.EndGroupCondition();
                }

                qualifier.AppendCondition("BusinessObject.Hide", false);
                qualifier.AppendCondition("AnyInactive", false);
                qualifier.AppendCondition("BusinessObject.EffectiveDefaultFlag", true);
                qualifier.AppendCondition("PETemplateUid", peTemplateUid);

                if (peParentSystemUid != Guid.Empty)
                {
                    qualifier.AppendCondition("PEParentSystemUid", peParentSystemUid);
                }

                if (peSystemUid != Guid.Empty)
                {
                    qualifier.AppendCondition("PESystemUid", peSystemUid);
                }

                // Keeps only rows where the database function, given the row's default flag and
                // its description-level overrides, yields true. The ids are inserted as text in
                // the 36-character Guid format.
                qualifier.AppendCondition("dbo.GetPEDefaultFlag(ViewFindPEDescription.DefaultFlag, '" + clinicCenterUid.ToString() + "', '" + providerUid.ToString() + "', ViewFindPEDescription.DescriptionClinicCenterOverride, ViewFindPEDescription.DescriptionProviderOverride)", true);
                // This and the next two conditions require the hide flag for the parent system,
                // system and symptom levels to be false, so a row drops out if any of those levels
                // is hidden.
                qualifier.AppendCondition("dbo.GetHideFlag(NULL, '" + clinicCenterUid.ToString() + "', '" + providerUid.ToString() + "', ViewFindPEDescription.ParentSystemClinicCenterOverride, ViewFindPEDescription.ParentSystemProviderOverride)", false);
                qualifier.AppendCondition("dbo.GetHideFlag(NULL, '" + clinicCenterUid.ToString() + "', '" + providerUid.ToString() + "', ViewFindPEDescription.SystemClinicCenterOverride, ViewFindPEDescription.SystemProviderOverride)", false);
                qualifier.AppendCondition("dbo.GetHideFlag(NULL, '" + clinicCenterUid.ToString() + "', '" + providerUid.ToString() + "', ViewFindPEDescription.SymptomClinicCenterOverride, ViewFindPEDescription.SymptomProviderOverride)", false);
                // Description-level hide check; unlike the three above it passes 'pe' as the first
                // argument instead of NULL.
                qualifier.AppendCondition("dbo.GetHideFlag('pe', '" + clinicCenterUid.ToString() + "', '" + providerUid.ToString() + "', ViewFindPEDescription.DescriptionClinicCenterOverride, ViewFindPEDescription.DescriptionProviderOverride)", false);

                FetchSpecification<ViewFindPEDescription> fetchSpecification = new FetchSpecification<ViewFindPEDescription>(objectContext);

                //help query optimzation for brokers
                fetchSpecification.Qualifier = qualifier.Qualifer;
                fetchSpecification.Option = "FORCE ORDER";

                IEntityObjectList<ViewFindPEDescription> entityObjectList;

                // Only the fetch is timed, under the label Query.
                using (new Neo.Core.PerformanceTrace("Query"))
                {
                    entityObjectList = fetchSpecification.GetObjects(false);
                }

                Neo.Framework.EntityObjectSerializer entityObjectSerializer = new Neo.Framework.EntityObjectSerializer(entityObjectList);

                // The context is not disposed on this path; it is passed to the serializer
                // instead.
                return entityObjectSerializer.DisposeAfterSerialize(objectContext);
            }
            catch (Exception)
            {
                // Needed because the context never reached the serializer when an exception
                // occurred before the return.
                objectContext.Dispose();
                throw;
            }
        }
    }
}
