/*
 * Accumulates benefit values parsed from an eligibility response onto a single EligibilityRequest,
 * remembering in a list which fields it has already written. Callers feed it one benefit at a
 * time, and each method checks that list first. For the status, the coinsurance fields and the
 * met, remaining and deductible amounts, the first accepted value sticks and later ones are
 * ignored. Copayment works differently: it routes each amount to the primary, specialist or other
 * copay slot and can replace earlier primary or specialist values. ReorderCopayments can then swap
 * primary and specialist. Because the list lives in the instance, one tracker serves one request.
 */
using System;
using System.Collections.Generic;
using cyviRix.Prm.BusinessObject;
using cyviRix.Framework.Reporting;

namespace FrameworkBO.X12_270_271.Eligibility
{
    internal class EligibilityRequestBenefitTracker
    {
        /// <summary>
        /// Names of request fields already written; the Contains checks on this list are what make
        /// first-written values stick. Copayment can add the same name more than once, which
        /// Contains tolerates.
        /// </summary>
        private readonly List<string> itemUpdated;
        /// <summary>
        /// The request that every method reads and mutates in place.
        /// </summary>
        private readonly EligibilityRequest eligibilityRequest;

        public EligibilityRequestBenefitTracker(EligibilityRequest eligibilityRequest)
        {
            this.itemUpdated = new List<string>();
            this.eligibilityRequest = eligibilityRequest;
        }

        internal void ReorderCopayments(WorkflowLog workflowLog)
        {
            var log = WorkflowLog.Create("ReorderCopayments", workflowLog);
            // Swaps only when both copays are present and primary exceeds specialist. For example,
            // primary 40 and specialist 15 become primary 15 and specialist 40, while equal values
            // stay put.
            if (eligibilityRequest.CopayPrimaryNull != null)
            {
                if (eligibilityRequest.CopaySpecialistNull != null)
                {
                    log.Add("eligibilityRequest.CopayPrimaryNull != null && eligibilityRequest.CopaySpecialistNull != null");
                    if (eligibilityRequest.CopayPrimary > eligibilityRequest.CopaySpecialist)
                    {
                        log.Add("eligibilityRequest.CopayPrimary > eligibilityRequest.CopaySpecialist");
                        var oldPrimaryCopay = eligibilityRequest.CopayPrimaryNull;
                        eligibilityRequest.CopayPrimaryNull = eligibilityRequest.CopaySpecialistNull;
                        eligibilityRequest.CopaySpecialistNull = oldPrimaryCopay;
                        if (oldPrimaryCopay != null && oldPrimaryCopay.HasValue)
                        {
                            log.Add($"oldPrimaryCopay.Value: {oldPrimaryCopay.Value}");
                        }
                    }
                }
            }
        }

        internal void Copayment(ListEligibilityServiceType est, string copay, WorkflowLog workflowLog)
        {
            var eligibilityRequest = this.eligibilityRequest;
            var log = WorkflowLog.Create("Copayment", workflowLog);
            log.Add($"Copay Checked: {est?.Copay}");
            log.Add($"Specialty Checked: {est?.SpecialtyCopay}");
            log.Add($"Other Checked: {est?.OtherCopay}");
            // An empty or non-numeric copay string yields null, and the method returns without
            // touching any slot.
            var copayment = SafeConvertDecimal(copay);
          
            //if the copay is undefined return
            if (copayment == null)
            {
                log.Add("Copay is undefined - Return");
                return;
            }

            var copayUpdated = false;
            // Primary takes the amount if it was never set or if the new amount is lower, so it
            // tracks the lowest copay seen; the est flags can still veto it. With est null and
            // copays 10, 25, 5: 10 fills primary; 25 fails here because 10 > 25 is false, so it
            // goes to specialist; 5 then replaces primary.
            if (!itemUpdated.Contains("CopayPrimary") || ((eligibilityRequest.CopayPrimaryNull??0) > (copayment??0)))
            {
                if (est == null || est.Copay)
                {
                    eligibilityRequest.CopayPrimaryNull = copayment;
                    itemUpdated.Add("CopayPrimary");
                    copayUpdated = true;
                }
            }
            // Reached only if primary was not written. Specialist takes the amount if it is unset
            // or lower than the new amount, so it tracks the highest copay routed here.
            if (!copayUpdated && (!itemUpdated.Contains("CopaySpecialist") || (eligibilityRequest.CopaySpecialistNull??0) < (copayment??0)))
            {
                if (est == null || est.SpecialtyCopay)
                {
                    eligibilityRequest.CopaySpecialistNull = copayment;
                    itemUpdated.Add("CopaySpecialist");
                    copayUpdated = true;
                }
            }
            // Other is first-write-only and gets the amount only if neither earlier slot took it;
            // otherwise the amount is dropped.
            if (!copayUpdated && !itemUpdated.Contains("CopayOther"))
            {
                if (est == null || est.OtherCopay)
                {
                    eligibilityRequest.CopayOtherNull = copayment;
                    itemUpdated.Add("CopayOther");
                }
            }
            log.Add($"CopayPrimaryNull : {eligibilityRequest.CopayPrimaryNull} ");
            log.Add($"CopaySpecialistNull : {eligibilityRequest.CopaySpecialistNull} ");
            log.Add($"CopayOtherNull : {eligibilityRequest.CopayOtherNull} ");
        }

        /// <summary>
        /// Determines if the value specified is less than the target.
        /// </summary>
        /// <param name="currentCopaySpecialistNull"></param>
        /// <param name="targetCopaySpecialistNull"></param>
        /// <returns></returns>
        private bool IsCurrentValueLess(decimal? currentCopaySpecialistNull, decimal? targetCopaySpecialistNull)
        {
            // Nulls count as zero, so (null, 5) compares 0 < 5 and returns true.
            var current = currentCopaySpecialistNull ?? 0;
            var target = targetCopaySpecialistNull ?? 0;
            return current < target;
        }

        public void EligibilityStatus(string ebiCode, ListEligibilityServiceType est, WorkflowLog workflowLog = null)
        {
            var log = WorkflowLog.Create("EligibilityRequestBenefitTracker.EligibilityStatus", workflowLog);
            log.Add($"itemUpdated.Contains( EligibilityStatusUid ): {itemUpdated.Contains("EligibilityStatusUid")}");
            log.Add($"(est != null): {est != null}");

            // Leaves the status alone once it is set, or when a service-type row is given whose
            // EligibilityStatus flag is off. A null est does not block the update.
            if (itemUpdated.Contains("EligibilityStatusUid") || (est != null && !est.EligibilityStatus))
            {
                // est may be null here when the first condition matched, hence the
                // null-conditional.
                log.Add($"(!est.EligibilityStatus): {!est?.EligibilityStatus}");
                log.Add(" (itemUpdated.Contains( EligibilityStatusUid ) || est != null && !est.EligibilityStatus) - Returning");
                return;
            }

            var eligilityStatusFactoryView = new ListEligibilityStatusFactory(this.eligibilityRequest.Context);
            // Looks up the status row whose ANSICode equals ebiCode. If none matches, nothing is
            // recorded, so a later call with another code can still set the status.
            var es = eligilityStatusFactoryView.FindFirst("ANSICode={0}", ebiCode);
            log.Add($"(es == null): {es == null} - If Null - Returning");
            if (es == null)
                return;
            log.Add($"es.EligibilityStatusUid {es.EligibilityStatusUid}");
            this.eligibilityRequest.EligibilityStatusUid = es.EligibilityStatusUid;
            itemUpdated.Add("EligibilityStatusUid");
        }

        internal void InNetworkCoinsurance(string percent, WorkflowLog workflowLog)
        {
            var log = WorkflowLog.Create("EligibilityRequestBenefitTracker.InNetworkCoinsurance", workflowLog);
            log.Add($"itemUpdated: {itemUpdated} - If contains InNetworkCoinsurance Return");
            // Marked as set only when the percent parses, so a later valid percent can still
            // fill it.
            if (itemUpdated.Contains("InNetworkCoinsurance")) { return; }

            // An empty or non-numeric percent writes null to the field and leaves it unmarked.
            this.eligibilityRequest.InNetworkCoinsuranceNull = SafeConvertDecimal(percent);

            // Values below 1 are read as fractions and scaled to percent: "0.2" becomes 20, while
            // "20" stays 20.
            if (eligibilityRequest.InNetworkCoinsuranceNull != null && eligibilityRequest.InNetworkCoinsurance < 1)
            { this.eligibilityRequest.InNetworkCoinsurance = this.eligibilityRequest.InNetworkCoinsurance * 100; }

            if (eligibilityRequest.InNetworkCoinsuranceNull != null) { itemUpdated.Add("InNetworkCoinsurance"); }
            log.Add($"eligibilityRequest.InNetworkCoinsurance  : {eligibilityRequest.InNetworkCoinsurance} ");
        }

        internal void InPlanBenefit(string tpq, decimal? amount, WorkflowLog workflowLog)
        {
            var log = WorkflowLog.Create("EligibilityRequestBenefitTracker.InPlanBenefit", workflowLog);
            // Each qualifier maps to one field, and the first amount for it wins even if that
            // amount is null. Other qualifiers change nothing but are still logged.
            if (tpq == "24" && !itemUpdated.Contains("InNetworkMet"))
            {
                eligibilityRequest.InNetworkMetNull = amount;
                itemUpdated.Add("InNetworkMet");
            }
            else if (tpq == "29" && !itemUpdated.Contains("InNetworkRemaining"))
            {
                eligibilityRequest.InNetworkRemainingNull = amount;
                itemUpdated.Add("InNetworkRemaining");
            }
            else if (tpq == "23" && !itemUpdated.Contains("InNetworkDeductible"))
            {
                eligibilityRequest.InNetworkDeductibleNull = amount;
                itemUpdated.Add("InNetworkDeductible");
            }
            log.Add($"eligibilityRequest.InNetworkMetNull : {eligibilityRequest.InNetworkMetNull} ");
            log.Add($"eligibilityRequest.InNetworkRemainingNull : {eligibilityRequest.InNetworkRemainingNull} ");
            log.Add($"eligibilityRequest.InNetworkDeductibleNull : {eligibilityRequest.InNetworkDeductibleNull} ");
        }

        internal void OutNetworkCoinsurance(string percent, WorkflowLog workflowLog)
        {
            var log = WorkflowLog.Create("EligibilityRequestBenefitTracker.OutNetworkCoinsurance", workflowLog);
            log.Add($"itemUpdated: {itemUpdated} - If contains OutNetworkCoinsurance - Return");
            if (itemUpdated.Contains("OutNetworkCoinsurance")) { return; }

            // Same parsing and fraction scaling as InNetworkCoinsurance: "0.35" becomes 35, and a
            // failed parse writes null without marking the field.
            this.eligibilityRequest.OutNetworkCoinsuranceNull = SafeConvertDecimal(percent);

            if (eligibilityRequest.OutNetworkCoinsuranceNull != null && eligibilityRequest.OutNetworkCoinsurance < 1)
            { this.eligibilityRequest.OutNetworkCoinsurance = this.eligibilityRequest.OutNetworkCoinsurance * 100; }

            log.Add($"eligibilityRequest.OutNetworkCoinsuranceNull: {eligibilityRequest.OutNetworkCoinsuranceNull}");
            if (eligibilityRequest.OutNetworkCoinsuranceNull != null) { itemUpdated.Add("OutNetworkCoinsurance"); }
        }

        public void OutOfNetworkBenefit(string tpq, decimal? amount, WorkflowLog workflowLog)
        {
            var log = WorkflowLog.Create("EligibilityRequestBenefitTracker.OutOfNetworkBenefit", workflowLog);
            // Mirrors InPlanBenefit for the out-of-network fields, with the same
            // qualifier-to-field mapping and first-write rule.
            if (tpq == "24" && !itemUpdated.Contains("OutNetworkMet"))
            {
                eligibilityRequest.OutNetworkMetNull = amount;
                itemUpdated.Add("OutNetworkMet");
            }
            else if (tpq == "29" && !itemUpdated.Contains("OutNetworkRemaining"))
            {
                eligibilityRequest.OutNetworkRemainingNull = amount;
                itemUpdated.Add("OutNetworkRemaining");
            }
            else if (tpq == "23" && !itemUpdated.Contains("OutNetworkDeductible"))
            {
                eligibilityRequest.OutNetworkDeductibleNull = amount;
                itemUpdated.Add("OutNetworkDeductible");
            }
        }

        public decimal? SafeConvertDecimal(string value)
        {
            // Null, empty and non-numeric strings all yield null instead of throwing. Parsing uses
            // the current culture, so decimal separators follow it.
            if (String.IsNullOrEmpty(value)) { return null; }

            if(!decimal.TryParse(value, out var result ))
            {
                return null;
            }
             
            return result;
        }
    }
}
