/*
 * Reads and writes the free-text comment of each FND tile on a visit, where each tile id maps to
 * an HTML field and, for most tiles, an older RTF field on VisitComment that is converted to HTML
 * when the HTML field is empty. GetContent takes the current text from the visit's last comment.
 * For the Plan tile it adds one heading-plus-plan section per diagnosis. It then queries the
 * patient's newest earlier visit, once for any provider and once for the rendering provider, to
 * fill the previous comments. UpdateContent writes the text into a chosen or newly created
 * VisitComment and saves the context. dxTileConfigList is instance state that LoadDxTileConfig
 * fills and GetDxConfig reads, so a load must come first; GetCurrentPlanDxData does this on each
 * call.
 */
#region Using Directives

using AppService.Core.Models.FND;
using AppService.Core.Models.FND.VisitComment;
using AppService.Frameworks.Validation;
using cyviRix.Framework.Context;
using cyviRix.FrameworkBO.Interfaces.FND;
using cyviRix.Prm.BusinessObject;
using cyviRix.Prm.BusinessObject.NonEntityObjects;
using log4net;
using Neo.Core;
using Neo.Core.Qualifiers;
using Neo.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

#endregion

namespace cyviRix.FrameworkBO.FND
{
    /// <summary>
    /// This class manage FND Visit Comment CRUD 
    /// </summary>
    public class FndVisitCommentService : IFndVisitCommentService
    {
        /// <summary>
        /// Each diagnosis or configuration name that GetCurrentPlanDxData puts into the plan text
        /// is wrapped in this tag pair as a heading.
        /// </summary>
        private const string preHTMLTag = "<h4>";
        private const string postHTMLTag = "</h4>";
        /// <summary>
        /// Holds the configurations with Inactive = 0, replaced on every GetCurrentPlanDxData call;
        /// GetDxConfig reads it and would fail on a null list if called before any load.
        /// </summary>
        private IEntityObjectList<ListDxTileConfiguration> dxTileConfigList;

        /// <summary>
        /// Stores system guids needed in FND.
        /// </summary>
        public object SystemGuids { get; private set; }

        #region Helper Methods

        /// <summary>
        /// This method convert old RTF comment to HTML
        /// </summary>
        /// <param name="rtf"></param>
        /// <returns></returns>
        private string RtfToHTML(string rtf)
        {
            // Null is returned both for null or empty input and for RTF the converter rejects, so
            // callers get null rather than an exception.
            string result = null;
            if(String.IsNullOrEmpty(rtf))
            {
                return result;
            }
            // Any converter exception is swallowed, so one malformed old RTF comment cannot make a
            // whole tile load fail.
            try
            {
                result = StringConverts.ConvertRtfToHtml(rtf);
            }
            catch
            {
                //ignore parser errors
            }
            return result;
        }

        /// <summary>
        /// Returns the first non-empty text for the tile, going from the highest DisplayOrder down
        /// and preferring the HTML field over converted RTF. It returns an empty string when the
        /// visit has no comments. Tiles without a branch here, such as Vitals, leave it empty, and
        /// it can be null when the last one tried is an RTF field the converter rejects.
        /// </summary>
        private string GetPreviousComment(Visit visit, Guid tileId)
        {
            string previousComment = string.Empty;
            // Descending order tries the newest record first, since CreateNewVisitComment gives
            // each new comment DisplayOrder equal to the count before it.
            IEntityObjectList<VisitComment> commentList = visit.VisitCommentVisit.GetSortedList("DisplayOrder", SortDirection.Descending);
            foreach (VisitComment vc in commentList)
            {
                if(tileId == SystemGuid.FndCCHPITileUid)
                {
                    if (!String.IsNullOrEmpty(vc.CCCommentHTML))
                        previousComment = vc.CCCommentHTML;
                    else
                        previousComment = RtfToHTML(vc.CCComment);
                }
                else if (tileId == SystemGuid.FndPhysicalExamTileUid)
                {
                    if (!String.IsNullOrEmpty(vc.PECommentHTML))
                        previousComment = vc.PECommentHTML;
                    else
                        previousComment = RtfToHTML(vc.PEComment);
                }
                else if (tileId == SystemGuid.FndROSTileUid)
                {
                    if (!String.IsNullOrEmpty(vc.RosCommentHTML))
                        previousComment = vc.RosCommentHTML;
                    else
                        previousComment = RtfToHTML(vc.RosComment);
                }
                else if (tileId == SystemGuid.FndPlanTileUid)
                {
                    // The DST sections are appended only while that earlier visit is not
                    // completed. Example: instruction "<p>A</p>" and DST "<h4>X</h4><p>b</p>" give
                    // both joined for an open visit and just "<p>A</p>" for a completed one. A
                    // null from RtfToHTML joins as an empty string.
                    if (!String.IsNullOrEmpty(vc.PatientInstructionHTML))
                        previousComment = vc.PatientInstructionHTML + (!String.IsNullOrEmpty(vc.DSTCommentHTML) && !visit.IsCompleted ? vc.DSTCommentHTML : String.Empty);
                    else
                        previousComment = RtfToHTML(vc.PatientInstruction) + (!String.IsNullOrEmpty(vc.DSTCommentHTML) && !visit.IsCompleted ? vc.DSTCommentHTML : String.Empty);
                }
                else if (tileId == SystemGuid.FndVisitDiagnosisTileUid)
                {
                    if (!String.IsNullOrEmpty(vc.DXCommentHTML))
                        previousComment = vc.DXCommentHTML;
                    else
                        previousComment = RtfToHTML(vc.DXComment);
                }
                else if (tileId == SystemGuid.FndServicesPerformedTileUid)
                {
                    if (!String.IsNullOrEmpty(vc.SPCommentHTML))
                        previousComment = vc.SPCommentHTML;
                    else
                        previousComment = RtfToHTML(vc.SPComment);
                }
                else if (tileId == SystemGuid.FndServicesOrderedTileUid)
                {
                    if (!String.IsNullOrEmpty(vc.SOCommentHTML))
                        previousComment = vc.SOCommentHTML;
                    else
                        previousComment = RtfToHTML(vc.SOComment);
                }

                // previousComment is overwritten on every pass, so this break is what keeps the
                // first non-empty text found; otherwise the next, lower-ordered comment is tried.
                if (!string.IsNullOrEmpty(previousComment))
                {
                    break;
                }
            }

            return previousComment;
        }

        /// <summary>
        /// Finds at most one visit of the same patient that is not this visit and is dated on or
        /// before it, newest first. Passing Guid.Empty for the provider leaves the provider
        /// unfiltered.
        /// </summary>
        private IEntityObjectList<Visit> GetMustRecentPreviousVisit(ObjectContext objectContext, Visit visit, List<Guid> restrictedVisitUids, Guid renderingProviderUid)
        {
            VisitFactory vistFactory = new VisitFactory(objectContext);
            FetchSpecification fs = new FetchSpecification(vistFactory.EntityMap);
            // With the limit of one and the VisitDate descending sort set below, the single row
            // returned is the newest visit that qualifies.
            fs.FetchLimit = 1;
            DynamicQualifier qualifer = new DynamicQualifier();
            qualifer.AppendCondition("PatientUid", visit.PatientUid);
            if (renderingProviderUid != Guid.Empty)
                qualifer.AppendCondition("RenderingProviderUid", renderingProviderUid);
            // The visit type must be either null or none of the four listed types; the nested And
            // group holds the four NotEqual tests.
            qualifer.BeginGroupCondition(DynamicQualifier.ConjunctorType.Or);
            qualifer.AppendCondition("VisitTypeUid", null);
            qualifer.BeginGroupCondition(DynamicQualifier.ConjunctorType.And);
            qualifer.AppendCondition("VisitTypeUid", DynamicQualifier.ComparisonType.NotEqual, SystemGuid.VisitType_StrikeOut);
            qualifer.AppendCondition("VisitTypeUid", DynamicQualifier.ComparisonType.NotEqual, SystemGuid.VisitType_Private);
            qualifer.AppendCondition("VisitTypeUid", DynamicQualifier.ComparisonType.NotEqual, SystemGuid.VisitType_Lab);
            qualifer.AppendCondition("VisitTypeUid", DynamicQualifier.ComparisonType.NotEqual, SystemGuid.VisitType_Refill);
            qualifer.EndGroupCondition();
            qualifer.EndGroupCondition();
            // The clinical note type must also differ from all three listed note types.
            qualifer.BeginGroupCondition(DynamicQualifier.ConjunctorType.And);
            qualifer.AppendCondition("ClinicalNoteTypeUid", DynamicQualifier.ComparisonType.NotEqual, SystemGuid.ClinicalNoteType_Order);
            qualifer.AppendCondition("ClinicalNoteTypeUid", DynamicQualifier.ComparisonType.NotEqual, SystemGuid.ClinicalNoteType_General);
            qualifer.AppendCondition("ClinicalNoteTypeUid", DynamicQualifier.ComparisonType.NotEqual, SystemGuid.ClinicalNoteType_GeneralCC);
            qualifer.EndGroupCondition();
            qualifer.AppendCondition("VisitUid", DynamicQualifier.ComparisonType.NotEqual, visit.VisitUid);
            // LessThanEqualTo means a visit with the same date as the current one still counts as
            // previous.
            qualifer.AppendCondition("VisitDate", DynamicQualifier.ComparisonType.LessThanEqualTo, visit.VisitDate);
            // A null or empty restricted list adds no condition; otherwise those visit ids are
            // excluded.
            if(restrictedVisitUids != null && restrictedVisitUids.Count > 0)
            {
                qualifer.AppendNotInCondition("VisitUid", new object[] { restrictedVisitUids });
            }
            fs.Qualifier = qualifer.Qualifer;
            List<PropertyComparer> sortOrderings = new List<PropertyComparer>();
            sortOrderings.Add(new PropertyComparer("VisitDate", SortDirection.Descending));
            fs.SortOrderings = sortOrderings.ToArray();
            IEntityObjectList<Visit> vistList = vistFactory.Find(fs);
            return vistList;
        }
        /// <summary>
        /// Fills PreviousDate, PreviousComment and the "samenote" macro from the newest earlier
        /// visit, then CurrentUserPreviousComment from the newest earlier visit of the same
        /// rendering provider. When no visit qualifies, those fields are left as they were.
        /// </summary>
        private void PopulatePreviousVisitComment(ObjectContext objectContext, Visit visit, List<Guid> restrictedVisitUids, Guid tileId, FndVisitCommentDto result)
        {


            //step 1. the most recently talk "Visit", which are not StrikeOut/Private/Lab/Refill. and only limit 1 record  return 
            //2. get the most recently talk "Visit", which are not StrikeOut/Private/Lab/Refill. and user is self, and only limit 1 record return 

            IEntityObjectList<Visit> previousVisitList = GetMustRecentPreviousVisit(objectContext, visit, restrictedVisitUids,Guid.Empty);

            if (previousVisitList.Count > 0)
            {
                result.PreviousDate = previousVisitList[0].VisitDate;
                result.PreviousComment = GetPreviousComment(previousVisitList[0], tileId);
                // The "samenote" macro is offered only when the earlier visit has the same
                // clinical note type as the current one.
                if(visit.ClinicalNoteTypeUid == previousVisitList[0].ClinicalNoteTypeUid)
                    result.OptionalMacros.Add("samenote");
            }

            // If the visit's RenderingProviderUid is Guid.Empty, no provider filter is added, so
            // this repeats the first query and yields the same visit.
            IEntityObjectList<Visit> currentUserPreviousVisitList = GetMustRecentPreviousVisit(objectContext, visit, restrictedVisitUids, visit.RenderingProviderUid);
            if (currentUserPreviousVisitList.Count > 0)
            {
                result.CurrentUserPreviousComment = GetPreviousComment(currentUserPreviousVisitList[0], tileId);
            }

        }

        #endregion

        /// <summary>
        /// The new record takes DisplayOrder equal to the current count; with two existing comments
        /// (orders 0 and 1) it gets 2, which ranks it first in GetPreviousComment's descending
        /// walk.
        /// </summary>
        private VisitComment CreateNewVisitComment(Visit visit)
        {
            VisitComment newVisitComment = visit.Context.CreateObject<VisitComment>();
            newVisitComment.VisitUid = visit.VisitUid;
            newVisitComment.DisplayOrder = visit.VisitCommentVisit.Count;
            return newVisitComment;
        }

        /// <summary>
        /// A completed visit, or one with no comments, always gets a new record, so saved text on a
        /// completed visit is never edited in place. Otherwise the first element of the collection
        /// is edited.
        /// </summary>
        private VisitComment SelectVisitComment(Visit visit)
        {
            VisitComment visitComment = null;
            if (visit.IsCompleted || visit.VisitCommentVisit.Count == 0)
                visitComment = CreateNewVisitComment(visit);
            else
                visitComment = visit.VisitCommentVisit[0];
            return visitComment;
        }

        
        /// <summary>
        /// Loads every configuration with Inactive = 0 into dxTileConfigList, replacing whatever an
        /// earlier call loaded.
        /// </summary>
        private void LoadDxTileConfig(ObjectContext oc)
        {
            ListDxTileConfigurationFactory dxTileConfigFactory = new ListDxTileConfigurationFactory(oc);
            FetchSpecification fs = new FetchSpecification(dxTileConfigFactory.EntityMap);
            DynamicQualifier qualifer = new DynamicQualifier();
            qualifer.AppendCondition("Inactive", 0);
            fs.Qualifier = qualifer.Qualifer;
            this.dxTileConfigList = oc.GetObjects<ListDxTileConfiguration>(fs);
        }
        /// <summary>
        /// Returns the first loaded configuration whose range contains the ICD-10 code. While
        /// scanning, it remembers a configuration named "NOS" with an empty range and returns it
        /// only when nothing matches; with neither, the result is null.
        /// </summary>
        private ListDxTileConfiguration GetDxConfig(string icd10Code)
        {

            ListDxTileConfiguration defaultConfig = null;
            foreach (ListDxTileConfiguration dxTileConfig in this.dxTileConfigList)
            {
                // If several configurations are NOS ones, the last one seen before a match or the
                // end becomes the fallback.
                if (dxTileConfig.Name == "NOS" && String.IsNullOrEmpty(dxTileConfig.Range))
                    defaultConfig = dxTileConfig;
                if (ActiveProblemService.IsDiagnosisCodeInRange(dxTileConfig.Range, icd10Code))
                {
                    return dxTileConfig;
                }
            }
            return defaultConfig;
        }
        /// <summary>
        /// Appends, for each diagnosis that has plan HTML, a heading and that plan to currentPlan.
        /// When the visit has no diagnoses, currentPlan comes back unchanged, even if null. Passing
        /// an empty string yields just the diagnosis sections, which is how the DST comment is
        /// built.
        /// </summary>
        private string GetCurrentPlanDxData(Visit visit, string currentPlan)
        {
            if (visit.VisitDiagnosisVisit.Count < 1)
                return currentPlan;

            // The configuration list must be loaded before GetDxConfig runs in the loop below.
            LoadDxTileConfig(visit.Context);

            string planTextPlusDST = currentPlan;
            // Null is turned into an empty string so the Length checks and the appends below work.
            if (String.IsNullOrEmpty(planTextPlusDST))
                planTextPlusDST = "";

            // Records the auto-sync configurations already written, so each of them contributes a
            // section only for its first diagnosis in collection order.
            List<Guid> processedDxTileConfigId = new List<Guid>();

            foreach (VisitDiagnosis visitDiagnosis in visit.VisitDiagnosisVisit)
            {
                if (!String.IsNullOrEmpty(visitDiagnosis.DxPlanHTML))
                {
                    ListDxTileConfiguration dxConfig = GetDxConfig(visitDiagnosis.Code10);
                    // A diagnosis that no configuration takes (no range match and no NOS fallback)
                    // is shown as under the default configuration.
                    if (dxConfig == null || dxConfig.DxTileConfigurationUid == SystemGuid.FndDefaultDxTileUid)
                    {
                        // The "<p></p>" separator goes only between sections, never before the
                        // first. Example: empty plan and diagnoses D1 "<p>a</p>", D2 "<p>b</p>"
                        // under the default configuration give
                        // "<h4>D1</h4><p>a</p><p></p><h4>D2</h4><p>b</p>".
                        if(planTextPlusDST.Length > 0)
                        {
                            planTextPlusDST += "<p></p>";
                        }
                        planTextPlusDST += preHTMLTag + visitDiagnosis.Name + postHTMLTag + visitDiagnosis.DxPlanHTML; //This is NOT, Visit Diagnosis filter is not included in FND's Dx tile.
                    }
                    else if (!dxConfig.AutoSyncDxs || !processedDxTileConfigId.Contains(dxConfig.DxTileConfigurationUid))
                    {
                        if (dxConfig.AutoSyncDxs)
                            processedDxTileConfigId.Add(dxConfig.DxTileConfigurationUid);
                        if (planTextPlusDST.Length > 0)
                        {
                            planTextPlusDST += "<p></p>";
                        }
                        planTextPlusDST += preHTMLTag + dxConfig.Name + postHTMLTag + visitDiagnosis.DxPlanHTML; //This is the case. VisitDiagnosis belong to Visit section in FND's Plan tile
                    }
                }
            }
            return planTextPlusDST;
        }


        /// <summary>
        /// Returns the tile's current text, the Plan tile's combined text and the previous-visit
        /// data. An unknown tileId gives a failure only when the visit has a last comment; without
        /// one, CurrentComment stays null and the call succeeds.
        /// </summary>
        public CommandResult<FndVisitCommentDto> GetContent(ObjectContext objectContext, Visit visit,List<Guid> restrictedVisitUids, CurrentUserDto user, Guid tileId)
        {
            FndVisitCommentDto dto = new FndVisitCommentDto { FndTileId = tileId, CurrentVisitDate = visit.VisitDate };

            VisitComment currentVisitComment = visit.GetLastVisitComment();

            if (currentVisitComment != null)
            {
                if(tileId == SystemGuid.FndCCHPITileUid)
                {
                    if (!String.IsNullOrEmpty(currentVisitComment.CCCommentHTML))
                        dto.CurrentComment = currentVisitComment.CCCommentHTML;
                    else
                        dto.CurrentComment = RtfToHTML(currentVisitComment.CCComment);
                }
                else if (tileId == SystemGuid.FndPhysicalExamTileUid)
                {
                    if (!String.IsNullOrEmpty(currentVisitComment.PECommentHTML))
                        dto.CurrentComment = currentVisitComment.PECommentHTML;
                    else
                        dto.CurrentComment = RtfToHTML(currentVisitComment.PEComment);
                }
                else if (tileId == SystemGuid.FndROSTileUid)
                {
                    if (!String.IsNullOrEmpty(currentVisitComment.RosCommentHTML))
                        dto.CurrentComment = currentVisitComment.RosCommentHTML;
                    else
                        dto.CurrentComment = RtfToHTML(currentVisitComment.RosComment);
                }
                else if (tileId == SystemGuid.FndPlanTileUid)
                {
                    if (!String.IsNullOrEmpty(currentVisitComment.PatientInstructionHTML))
                        dto.CurrentComment = currentVisitComment.PatientInstructionHTML;
                    else
                        dto.CurrentComment = RtfToHTML(currentVisitComment.PatientInstruction);
                }
                else if (tileId == SystemGuid.FndVitalsTileUid)
                {
                    // Vitals has no RTF field, so an empty HTML field leaves CurrentComment null.
                    if (!String.IsNullOrEmpty(currentVisitComment.VitalCommentHTML))
                        dto.CurrentComment = currentVisitComment.VitalCommentHTML;
                    //there is no vital comment rtf
                }
                else if (tileId == SystemGuid.FndVisitDiagnosisTileUid)
                {
                    if (!String.IsNullOrEmpty(currentVisitComment.DXCommentHTML))
                        dto.CurrentComment = currentVisitComment.DXCommentHTML;
                    else
                        dto.CurrentComment = RtfToHTML(currentVisitComment.DXComment);
                }
                else if (tileId == SystemGuid.FndServicesPerformedTileUid)
                {
                    if (!String.IsNullOrEmpty(currentVisitComment.SPCommentHTML))
                        dto.CurrentComment = currentVisitComment.SPCommentHTML;
                    else
                        dto.CurrentComment = RtfToHTML(currentVisitComment.SPComment);
                }
                else if (tileId == SystemGuid.FndServicesOrderedTileUid)
                {
                    if (!String.IsNullOrEmpty(currentVisitComment.SOCommentHTML))
                        dto.CurrentComment = currentVisitComment.SOCommentHTML;
                    else
                        dto.CurrentComment = RtfToHTML(currentVisitComment.SOComment);
                }
                else
                {
                    return CommandResult.Failure<FndVisitCommentDto>("tileId is invalid");
                }


            }
            // The combined plan is built even when there is no current comment, starting then from
            // null, so diagnosis sections still appear.
            if (tileId == SystemGuid.FndPlanTileUid)
            {
                string planTextPlusDST = GetCurrentPlanDxData(visit, dto.CurrentComment);
                dto.PlanTextPlusDST = planTextPlusDST;
            }
            // Previous-visit data is filled for every valid tile; for Vitals, GetPreviousComment
            // has no branch, so both previous comments come back empty.
            PopulatePreviousVisitComment(objectContext, visit, restrictedVisitUids, tileId, dto);

            return CommandResult.Success(dto);
        }

        /// <summary>
        /// Writes the DTO's CurrentComment into the tile's HTML field and saves. It fails, without
        /// saving, when the visit is not found or the tile id is unknown.
        /// </summary>
        public CommandResult<FndVisitCommentDto> UpdateContent(ObjectContext objectContext, Guid visitId, Guid tileId, FndVisitCommentDto visitCommentDto)
        {
            // The visit is loaded from the given context, so the edit and the save below happen in
            // that same context.
            Visit visit = objectContext.GetObject<Visit>(visitId);

            if (visit == null)
                return CommandResult.Failure<FndVisitCommentDto>("visitId is invalid");

            FndVisitCommentDto result = new FndVisitCommentDto();

            // A completed visit gets a new comment record here, so its earlier records are left as
            // they were.
            VisitComment visitComment = SelectVisitComment(visit);

            if(tileId == SystemGuid.FndCCHPITileUid)
            {
                visitComment.CCCommentHTML = visitCommentDto.CurrentComment;
            }
            else if (tileId == SystemGuid.FndPhysicalExamTileUid)
            {
                visitComment.PECommentHTML = visitCommentDto.CurrentComment;
            }
            else if (tileId == SystemGuid.FndROSTileUid)
            {
                visitComment.RosCommentHTML = visitCommentDto.CurrentComment;
            }
            else if (tileId == SystemGuid.FndPlanTileUid)
            {
                visitComment.PatientInstructionHTML = visitCommentDto.CurrentComment;
                // The DTO sent back gets plan plus diagnosis sections, while DSTCommentHTML stores
                // the sections alone. GetPreviousComment later appends those sections to a plan
                // read from this visit while the visit is still open.
                visitCommentDto.PlanTextPlusDST = GetCurrentPlanDxData(visit, visitCommentDto.CurrentComment);
                visitComment.DSTCommentHTML = GetCurrentPlanDxData(visit, string.Empty);
            }
            else if (tileId == SystemGuid.FndVitalsTileUid)
            {
                visitComment.VitalCommentHTML = visitCommentDto.CurrentComment;
            }
            else if (tileId == SystemGuid.FndVisitDiagnosisTileUid)
            {
                visitComment.DXCommentHTML = visitCommentDto.CurrentComment;
            }
            else if (tileId == SystemGuid.FndServicesPerformedTileUid)
            {
                visitComment.SPCommentHTML = visitCommentDto.CurrentComment;
            }
            else if (tileId == SystemGuid.FndServicesOrderedTileUid)
            {
                visitComment.SOCommentHTML = visitCommentDto.CurrentComment;
            }
            else
            {
                return CommandResult.Failure<FndVisitCommentDto>("FndTileId is invalid");
            }



            // The save covers every pending change in the context, including a record created by
            // SelectVisitComment.
            objectContext.SaveChanges(true, 30);

            // The caller's own DTO is returned, changed only in PlanTextPlusDST for the Plan tile.
            return  CommandResult.Success(visitCommentDto);
        }

        /// <summary>
        /// moving DST comment to plantile.
        /// </summary>
        /// <param name="visit"></param>
        public bool MergeDSTPlansToPlanTile(Visit visit)
        {
            // Rewrites the last comment's plan HTML as its plan text, with RTF converted when the
            // HTML field is empty, followed by the diagnosis plan sections. It returns false when
            // the visit has no comment. Nothing is saved here, so the caller must save the
            // context.
            VisitComment visitComment = visit.GetLastVisitComment();
            if (visitComment != null)
            {
                string planText = string.Empty;

                if (!String.IsNullOrEmpty(visitComment.PatientInstructionHTML))
                    planText = visitComment.PatientInstructionHTML;
                else
                    planText = RtfToHTML(visitComment.PatientInstruction);

                string planTextPlusDST = GetCurrentPlanDxData(visit, planText);

                // Each call appends the sections to whatever PatientInstructionHTML holds at that
                // moment.
                visitComment.PatientInstructionHTML = planTextPlusDST; //If DST is not belong to new visit diagnosis, the DST will be moved in to plan.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Saving current plan data to DST comment.
        /// </summary>
        /// <param name="visit"></param>
        public void SaveDSTToVisitComment(Visit visit, Guid dstConfigId)
        {
            // Stores only the diagnosis plan sections, built from an empty plan, in
            // DSTCommentHTML; a completed visit gets a new comment record for this. Nothing is
            // saved here.
            VisitComment visitComment = SelectVisitComment(visit);

            visitComment.DSTCommentHTML = GetCurrentPlanDxData(visit, string.Empty);
        }
    }
}
