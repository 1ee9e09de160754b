/*
 * Handles responses to prescription refill-request messages and turns stored pharmacy records into
 * transfer objects. The message-level SendRxRefill reloads the message in a child object context
 * and runs the per-item SendRxRefill over every refill item in index order. It may then add a
 * completion message, saves the child context and copies the message data back to the caller's
 * message. The per-item overload validates the item and records who submitted it. Depending on the
 * request source, it builds an outbound transmission and updates and resubmits the linked visit
 * medication. SelectRequestedRxRefill routes to a manual or an electronic selection helper by
 * request source.
 */
namespace cyviRix.FrameworkBO.Services.NCPDP
{
	public partial class PrescribeClientService : IPrescribeClientService
	{
		/// <summary>
		/// Returns null when no ListPharmacy with the given uid exists in the supplied context. The
		/// nested MasterPharmacy and PharmacyClearinghouse objects are filled only when those
		/// related records are present, so callers must null-check both levels.
		/// </summary>
		private AppService.Core.Models.Common.PharmacyDto MapListPharmacyToPharmacyDto(System.Guid pharmacyUid, Neo.Core.ObjectContext childContext)
		{
			AppService.Core.Models.Common.PharmacyDto pharmacyDetailDto = null;

			cyviRix.Prm.BusinessObject.ListPharmacy listPharmacy = new cyviRix.Prm.BusinessObject.ListPharmacyFactory(childContext).FindObject(pharmacyUid);

			if (listPharmacy != null)
			{
				// Id and PharmacyId both carry the pharmacy uid, and SelectedPharmacy always
				// starts false. IsMailOrder falls back to false when there is no master pharmacy,
				// so it has a value even when MasterPharmacy stays null.
				pharmacyDetailDto = new AppService.Core.Models.Common.PharmacyDto()
				{
					Id = listPharmacy.PharmacyUid,
					PharmacyId = listPharmacy.PharmacyUid,
					Name = listPharmacy.Name,
					SelectedPharmacy = false,
					Inactive = listPharmacy.Inactive,
					IsMailOrder = listPharmacy.MasterPharmacy?.MailOrderEnabled ?? false
				};

				if (listPharmacy.MasterPharmacy != null)
				{

					// The two clearinghouse flags fall back to false because the clearinghouse
					// link may be absent. The full clearinghouse object is attached separately
					// below, only when it exists.
					pharmacyDetailDto.MasterPharmacy = new AppService.Core.Models.Common.MasterPharmacyDto()
					{
						Id = listPharmacy.MasterPharmacy.MasterPharmacyUid,
						CrossStreet = listPharmacy.MasterPharmacy.CrossStreet,
						Name = listPharmacy.MasterPharmacy.Name,
						MailOrderEnabled = listPharmacy.MasterPharmacy.MailOrderEnabled,
						IsFaxOnly = listPharmacy.MasterPharmacy.IsFaxOnly,
						PharmacyClearinghouseUid = listPharmacy.MasterPharmacy.PharmacyClearinghouseUid,
						IsEpcsPharmacy = listPharmacy.MasterPharmacy.GetIsEpcsEnabled(),
						PharmacyClearinghouseInactivateFaxOnly = listPharmacy.MasterPharmacy.PharmacyClearinghouse?.InactivateFaxOnly ?? false,
						PharmacyClearinghouseInactive = listPharmacy.MasterPharmacy.PharmacyClearinghouse?.Inactive ?? false,
						ServiceLevelCode = listPharmacy.MasterPharmacy.ServiceLevelCodeNull,
						Inactive = listPharmacy.MasterPharmacy.Inactive,
						ConfiguredForEPrescribing = listPharmacy.MasterPharmacy.ConfiguredForEPrescribing(),
						NPI = listPharmacy.MasterPharmacy.NPI,
						Email = listPharmacy.MasterPharmacy.Email,
						IsMailOrder = listPharmacy.MasterPharmacy.MailOrderEnabled,
						SigDirectionsMaxLength = listPharmacy.MasterPharmacy.SigDirectionsMaxLength(),
					};

					if (listPharmacy.MasterPharmacy.PharmacyClearinghouse != null)
					{
						pharmacyDetailDto.MasterPharmacy.PharmacyClearinghouse = new AppService.Core.Models.Common.PharmacyClearinghouseDto()
						{
							Id = listPharmacy.MasterPharmacy.PharmacyClearinghouse.PharmacyClearinghouseUid,
							Name = listPharmacy.MasterPharmacy.PharmacyClearinghouse.Name,
							AssemblyQualifiedName = listPharmacy.MasterPharmacy.PharmacyClearinghouse.AssemblyQualifiedName,
							ExternalId = listPharmacy.MasterPharmacy.PharmacyClearinghouse.ExternalID,
							Inactive = listPharmacy.MasterPharmacy.PharmacyClearinghouse.Inactive,
							TestMode = listPharmacy.MasterPharmacy.PharmacyClearinghouse.TestMode
						};
					}
				}
			}

			return pharmacyDetailDto;
		}


		public void SendRxRefill(cyviRix.Prm.BusinessObject.Message_Rx_Refill_Request msg, System.Guid patientUid, System.Guid currentUserGuid)
		{
			msg.MessageDataXML.SetChanged(true);

			// All per-item work happens in a child of the message's context. If the per-item
			// overload throws, for example on a failed validation, the block is left before
			// SaveChanges, so no item's changes are saved.
			using (Neo.Core.ObjectContext childContext = cyviRix.Framework.NeoWrapper.ObjectContextFactory.CreateChildContext(msg.Context, "SendRxRefill"))
			{
				// The message is reloaded by uid inside the child context. The per-item overload
				// uses msg.Context, so it then creates and finds objects in the child context
				// rather than in the parent.
				cyviRix.Prm.BusinessObject.Message_Rx_Refill_Request tmpMsg = cyviRix.Prm.BusinessObject.MessageExtension.Cast<cyviRix.Prm.BusinessObject.Message_Rx_Refill_Request>(new cyviRix.Prm.BusinessObject.MessageFactory(childContext).FindObject(msg.MessageUid));

				for (int rxRefillItemIndex = 0; rxRefillItemIndex < tmpMsg.MessageDataXML.RxRefillItems.Count; rxRefillItemIndex++)
				{
					cyviRix.Prm.BusinessObject.MessageRxRefillData.RxRefillItem rxRefillItem = tmpMsg.MessageDataXML.RxRefillItems[rxRefillItemIndex];

					// isRxWorkflowProcess is passed as false, so this loop neither marks items as
					// RxWorkflowProcessed nor completes the message. Items that are already marked
					// processed are skipped inside the overload.
					SendRxRefill(tmpMsg, rxRefillItem, rxRefillItemIndex, false, patientUid, currentUserGuid);

				}

				// Only the first item's SendCompletionToUserGuid decides whether a completion
				// message is created, and it is also the recipient. A message with no items gets
				// no completion message.
				if (tmpMsg.MessageDataXML.RxRefillItems.Count > 0 && tmpMsg.MessageDataXML.RxRefillItems[0].SendCompletionToUserGuid != System.Guid.Empty)
				{
					CreateSendCompletionMessage(tmpMsg, currentUserGuid);
					// The completion message is created in the child context, and the data is
					// flagged as changed again so that the save and copy below include it.
					tmpMsg.MessageDataXML.SetChanged(true);
				}

				// Saves only when something changed. After the save, the message data edited in
				// the child context is copied onto the caller's msg, so the caller sees item
				// updates such as transmission info.
				if (childContext.HasChanges)
				{
					childContext.SaveChanges();
					tmpMsg.MessageDataXML.CopyToParentContext(tmpMsg, msg);
				}
			}
		}

		/// <summary>
		/// Processes one refill item against msg, working in msg.Context. It returns at once for
		/// items already processed by the workflow and throws when validation fails. It then
		/// branches on RefillRequestSource: RxChange builds a REFRES outbound transmission, Manual
		/// and RxHubManual resubmit the medication, and any other source only records the patient
		/// and the submitter.
		/// </summary>
		public void SendRxRefill(cyviRix.Prm.BusinessObject.Message_Rx_Refill_Request msg, cyviRix.Prm.BusinessObject.MessageRxRefillData.RxRefillItem rxRefillItem, int rxRefillItemIndex, bool isRxWorkflowProcess, System.Guid patientUid, System.Guid currentUserGuid)
		{
			if (rxRefillItem.RxWorkflowProcessed)
			{
				return;
			}

			// The accept-with-changes request is applied before validation, so ValidateRxRefill
			// and the warning list see the adjusted item.
			_prescribeService.SetAcceptWithChangesRequest(msg.Context, rxRefillItem, patientUid);

			if (!_prescribeService.ValidateRxRefill(msg.Context, rxRefillItem, patientUid, currentUserGuid))
			{
				System.Collections.Generic.List<string> warningMsgs = _prescribeService.EPrescribeWarnings(msg.Context, rxRefillItem, patientUid, currentUserGuid, false);
				// The warnings are joined with "; " and a trailing "; " is added. For example,
				// warnings A and B give "RxRefill does not validate:  A; B; ".
				throw new System.Exception("RxRefill does not validate:  " + string.Join("; ", warningMsgs) + "; ");
			}

			msg.PersonUid = patientUid;
			rxRefillItem.SubmitByUid = currentUserGuid;

			if (rxRefillItem.RefillRequestSource == cyviRix.Prm.BusinessObject.MessageRxRefillData.RequestSource.RxChange)
			{
				// The response refers back to the incoming request's message id and, by default,
				// to its prescriber order number. The normal accept path below replaces the order
				// number with the transmission's uid.
				rxRefillItem.RelatesToMessageID = rxRefillItem.RequestInfo.MessageID;
				rxRefillItem.PrescriberOrderNumber = rxRefillItem.RequestInfo.PrescriberOrderNumber;

				// The transmission is created before the switch because its uid serves as the
				// order id both on the medication's eRx request and on the refill item.
				cyviRix.Prm.BusinessObject.TransmissionOutbound transmission = new cyviRix.Prm.BusinessObject.TransmissionOutboundFactory(msg.Context).CreateObject();
				transmission.TransmissionType = "REFRES";
				transmission.ForeignObjectUid = msg.MessageUid;
				// The control XML records the message uid and the item's position in
				// RxRefillItems, plus the visit medication uid when one is linked. The index ties
				// the transmission back to a single item.
				if (rxRefillItem.RelVisitMedicationUid != System.Guid.Empty)
				{
					transmission.TransmissionControlXML = string.Format("<RxRefill><MessageUid>{0}</MessageUid><RxRefillIndex>{1}</RxRefillIndex><RelVisitMedicationUid>{2}</RelVisitMedicationUid></RxRefill>", msg.MessageUid.ToString(), rxRefillItemIndex, rxRefillItem.RelVisitMedicationUid);
				}
				else
				{
					transmission.TransmissionControlXML = string.Format("<RxRefill><MessageUid>{0}</MessageUid><RxRefillIndex>{1}</RxRefillIndex></RxRefill>", msg.MessageUid.ToString(), rxRefillItemIndex);
				}
				transmission.LastModifiedDate = System.DateTime.Now;

				switch (rxRefillItem.AcceptRefillRequest)
				{
					// Values 1 and 2 are handled the same way. Any other value, such as 0, skips
					// the medication update but still gets the transmission info and raw message
					// below.
					case 1:
					case 2:
						{
							cyviRix.Prm.BusinessObject.RelVisitMedication rvm = new cyviRix.Prm.BusinessObject.RelVisitMedicationFactory(msg.Context).FindObject(rxRefillItem.RelVisitMedicationUid);

							// Only a medication that is queued for transmission is changed.
							// Otherwise the response is flagged as a non-electronic accept.
							if (rvm.eRxStatusUid == cyviRix.Prm.BusinessObject.SystemGuid.eRxQueueForTransmissionStatusUid)
							{
								// Two cases turn the response into a deny-with-new: an EPCS
								// replace that IsIllegalEPCSReplace rejects, and a provider that
								// differs from a non-empty requesting provider. Both unmark the
								// medication as prescribed, point its eRx request at this
								// transmission and resubmit it as a new eRx.
								if (_prescribeService.IsIllegalEPCSReplace(rxRefillItem.AcceptRefillRequest, rvm))
								{
									rxRefillItem.IsDenyWithNewForIllegalEPCSReplace = true;
									rxRefillItem.PrescriberOrderNumber = rxRefillItem.RequestInfo.PrescriberOrderNumber;
									rvm.Prescribed = false;
									rvm.eRxRequest.TransmissionInfo.OrderUid = transmission.TransmissionOutboundUid;
									// The "N" format writes the uid as 32 hex digits without
									// hyphens, the same form used for the item's OrderID below.
									rvm.eRxRequest.TransmissionInfo.OrderID = transmission.TransmissionOutboundUid.ToString("N");
									rvm.eRxRequest.TransmissionInfo.OrderDateTime = System.DateTime.Now;
									rvm.eRxRequest.RelatesToMessageID = transmission.TransmissionOutboundUid.ToString("N");
									rvm.eRxRequest.SetChanged(true);

									_prescribeService.SubmitERx(rvm.Visit, currentUserGuid, null, rvm);

								}
								else if (rxRefillItem.ProviderUid != rxRefillItem.RequestProviderUid && rxRefillItem.RequestProviderUid != System.Guid.Empty)
								{
									rxRefillItem.IsDenyWithNewProviderChange = true;
									rxRefillItem.PrescriberOrderNumber = rxRefillItem.RequestInfo.PrescriberOrderNumber;
									rvm.Prescribed = false;
									rvm.eRxRequest.TransmissionInfo.OrderUid = transmission.TransmissionOutboundUid;
									rvm.eRxRequest.TransmissionInfo.OrderID = transmission.TransmissionOutboundUid.ToString("N");
									rvm.eRxRequest.TransmissionInfo.OrderDateTime = System.DateTime.Now;
									rvm.eRxRequest.RelatesToMessageID = transmission.TransmissionOutboundUid.ToString("N");
									rvm.eRxRequest.SetChanged(true);

									_prescribeService.SubmitERx(rvm.Visit, currentUserGuid, null, rvm);
								}
								else // all is normal either denied or accepted
								{
									// On a normal accept, the prescriber order number becomes this
									// transmission's uid. The medication is recorded as fulfilled
									// by eRx and dispensed, and its status message is cleared.
									rxRefillItem.PrescriberOrderNumber = transmission.TransmissionOutboundUid.ToString("N");
									rvm.Prescribed = true;
									rvm.FulfillmentMethod = cyviRix.Prm.BusinessObject.RelVisitMedication.FulfillmentMethods.Erx;
									rvm.FormularyXML.DeliveryMethod = "E";
									rvm.FulfillmentDateTime = System.DateTime.Now;
									rvm.Status = cyviRix.Prm.BusinessObject.RelVisitMedication.Statuss.Dispensed;
									rvm.SetProperty("StatusMessage", null);
								}
							}
							else
							{
								rxRefillItem.IsNonElectronicAcceptResponse = true;
							}

							// A disposition is sent only when the partner record for this system
							// guid is active and the item carries a transaction id. The status
							// sent is Deny.
							cyviRix.Prm.BusinessObject.ListIntegrationPartner lip = new cyviRix.Prm.BusinessObject.ListIntegrationPartnerFactory(msg.Context).FindFirst("IntegrationPartnerUid={0} and Inactive='0'", new object[] { cyviRix.Prm.BusinessObject.SystemGuid.ListIntegrationPartnerConnectiveRxRTPSUid });
							if (lip != null && !string.IsNullOrEmpty(rxRefillItem.ConnectiveRxTransactionID))
							{
								cyviRix.FrameworkBO.WebServices.RxDispositionService.SendRxDisposition(lip, rxRefillItem.ConnectiveRxTransactionID, AppService.Core.Models.RXDisposition.RxDispositionStatus.Deny);
							}

							// Runs for every 1 or 2 response in this branch, whichever sub-case
							// was taken above.
							AddVisitToPatientMedication(rvm, false);

							break;
						}
				}

				// Transmission info is written for every RxChange item, including values outside 1
				// and 2. SetTransmissionInfoChanged then registers the change on msg.
				rxRefillItem.TransmissionInfo.OrderID = transmission.TransmissionOutboundUid.ToString("N");
				rxRefillItem.TransmissionInfo.OrderUid = transmission.TransmissionOutboundUid;
				rxRefillItem.TransmissionInfo.OrderDateTime = System.DateTime.Now;
				rxRefillItem.SetTransmissionInfoChanged(msg);

				// The raw message is generated last, after the item fields above are set, so it
				// includes the final order number and transmission info.
				transmission.RawMessage = (new global::FrameworkBO.Util.NCPDPD.V6R1eRxRefillResponseCorepointXMLGenerator()).GenerateRxRefillRequest(msg, rxRefillItem).ToString();
				transmission.Description = "RxRefill Message Generated at " + System.DateTime.Now.ToString();

			}
			else if (rxRefillItem.RefillRequestSource == cyviRix.Prm.BusinessObject.MessageRxRefillData.RequestSource.Manual || rxRefillItem.RefillRequestSource == cyviRix.Prm.BusinessObject.MessageRxRefillData.RequestSource.RxHubManual)
			{
				// Manual sources create no outbound transmission. An accept (1 or 2) is flagged as
				// non-electronic, and the medication is submitted as a new eRx.
				switch (rxRefillItem.AcceptRefillRequest)
				{
					case 1:
					case 2:
						{
							rxRefillItem.IsNonElectronicAcceptResponse = true;

							cyviRix.Prm.BusinessObject.RelVisitMedication rvm = new cyviRix.Prm.BusinessObject.RelVisitMedicationFactory(msg.Context).FindObject(rxRefillItem.RelVisitMedicationUid);
							_prescribeService.SubmitERx(rvm.Visit, currentUserGuid, null, rvm);

							cyviRix.Prm.BusinessObject.ListIntegrationPartner lip = new cyviRix.Prm.BusinessObject.ListIntegrationPartnerFactory(msg.Context).FindFirst("IntegrationPartnerUid={0} and Inactive='0'", new object[] { cyviRix.Prm.BusinessObject.SystemGuid.ListIntegrationPartnerConnectiveRxRTPSUid });
							if (lip != null && !string.IsNullOrEmpty(rxRefillItem.ConnectiveRxTransactionID))
							{
								cyviRix.FrameworkBO.WebServices.RxDispositionService.SendRxDisposition(lip, rxRefillItem.ConnectiveRxTransactionID, AppService.Core.Models.RXDisposition.RxDispositionStatus.Deny);
							}

							AddVisitToPatientMedication(rvm, false);

							break;
						}
				}
			}

			// Only callers that pass true mark the item as processed, and the message is completed
			// once every item is processed. For example, with three items of which two were
			// processed earlier, processing the third completes the message, while processing the
			// second leaves it open.
			if (isRxWorkflowProcess)
			{
				rxRefillItem.RxWorkflowProcessed = true;

				bool allProcessed = true;
				for (int i = 0; i < msg.MessageDataXML.RxRefillItems.Count; i++)
				{
					if (!msg.MessageDataXML.RxRefillItems[i].RxWorkflowProcessed)
					{
						allProcessed = false;
					}
				}

				if (allProcessed)
				{
					msg.Complete(currentUserGuid);
				}
			}

		}

		/// <summary>
		/// Adds a new refill-response message in msg's context, as a child of msg, assigned to the
		/// first item's SendCompletionToUserGuid. It reads RxRefillItems[0], so it needs at least
		/// one item, which the caller checks.
		/// </summary>
		private void CreateSendCompletionMessage(cyviRix.Prm.BusinessObject.Message_Rx_Refill_Request msg, System.Guid currentUserGuid)
		{
			cyviRix.Prm.BusinessObject.Message_Rx_Refill_Request rr = msg.Context.CreateObject<cyviRix.Prm.BusinessObject.Message_Rx_Refill_Request>();

			rr.CreatedByUid = currentUserGuid;
			rr.PersonUid = msg.PersonUid;
			rr.MessageSubTypeUid = cyviRix.Prm.BusinessObject.SystemGuid.RxRefillResponseMessageSubType;
			rr.ParentMessageUid = msg.MessageUid;
			rr.MessageUrgencyUid = msg.MessageUrgencyUid;

			// isAllReject becomes true as soon as any item has a nonzero AcceptRefillRequest,
			// which picks the "processed" header. Only when every item is 0 is the "denied" header
			// used. For example, items 0, 0, 2 give "3 Refill(s) processed!", and items 0, 0 give
			// "2 Refill(s) denied!".
			bool isAllReject = false;
			foreach (cyviRix.Prm.BusinessObject.MessageRxRefillData.RxRefillItem item in msg.MessageDataXML.RxRefillItems)
			{
				if (item.AcceptRefillRequest != 0)
				{
					isAllReject = true;
					break;
				}
			}
			
			rr.Header = isAllReject ? string.Format("{0} Refill(s) processed!  Please let the patient/pharmacy know.", msg.MessageDataXML.RxRefillItems.Count) : string.Format("{0} Refill(s) denied!  Please let the patient/pharmacy know.", msg.MessageDataXML.RxRefillItems.Count);

			rr.AddAssignedToUserOrGroup(msg.MessageDataXML.RxRefillItems[0].SendCompletionToUserGuid, true);
		}

		/// <summary>
		/// Picks the manual helper for Manual and RxHubManual sources and the electronic helper for
		/// every other source. It passes all arguments through and returns that helper's result.
		/// </summary>
		public AppService.Core.Models.Medication.SigwriterResultsDto SelectRequestedRxRefill(Neo.Core.ObjectContext objectContext, cyviRix.Prm.BusinessObject.MessageRxRefillData.RxRefillItem rxRefillItem, int? acceptChangeRequestIndex, System.Guid patientUid)
		{
			AppService.Core.Models.Medication.SigwriterResultsDto sigwriterResultsDto = null;
			if (rxRefillItem.RefillRequestSource == cyviRix.Prm.BusinessObject.MessageRxRefillData.RequestSource.Manual || rxRefillItem.RefillRequestSource == cyviRix.Prm.BusinessObject.MessageRxRefillData.RequestSource.RxHubManual)
			{
				sigwriterResultsDto = SelectRequestedRxRefillManual(objectContext, rxRefillItem, acceptChangeRequestIndex, patientUid);
			}
			else
			{
				sigwriterResultsDto = SelectRequestedRxRefillElectronic(objectContext, rxRefillItem, acceptChangeRequestIndex, patientUid);
			}
			return sigwriterResultsDto;
		}
	}

}
