/*
 * Loads one provider and its related person, specialty, default service site, claim format values
 * and signatures, then writes them as XML elements through the inherited formatting helpers. Each
 * Load calls LoadData and, only when it finds the provider, calls FormatElements to write the
 * fields. One Load writes into a caller-supplied writer under a prefix; the other starts its own
 * output and wraps the fields in a Provider element that Save then completes. Whether the
 * permanent signature is wanted is cached in the inherited Needs dictionary, which LoadData resets
 * and FormatElements reads.
 */
using Neo.Core;
using Neo.Core.Qualifiers;
using cyviRix.Prm.BusinessObject;
using cyviRix.FrameworkBO.Util.ChartAccess;
using System;
using System.Collections.Generic;
using System.Xml;
using Neo.Framework;

namespace FrameworkBO.Util.DataFormatters
{
	/// <summary>
	/// ProviderContentSource class.
	/// </summary>
	public class ProviderContentSource : PersonContentSource

	{
		/// <summary>
		/// The entity references below are filled by LoadData and read by FormatElements, so
		/// FormatElements needs a successful LoadData before it runs.
		/// </summary>
		private Provider provider = null;
		private Person person = null;
		private ListSpecialty specialty = null;
		private ListServiceSite defaultServiceSite = null;
		private IEntityObjectList<ClaimFormatValue> claimFormatValues = null;
		/// <summary>
		/// Holds up to two signatures on the context path, or the provider's related signatures on
		/// the other path.
		/// </summary>
		private IEntityObjectList<ProviderSignature> signatures = null;

		/// <summary>
		/// Each member's ToString() is the element name written for that field, and is also the
		/// name searched for in the requested-fields document.
		/// </summary>
		public enum FieldNames
		{
			ProviderFirstName,
			ProviderLastName,
			ProviderMiddleName,
			ProviderFullName,
			ProviderLastCommaFirstName,
			ProviderPrimaryAddressLine1,
			ProviderPrimaryAddressLine2,
			ProviderPrimaryAddressCity,
			ProviderPrimaryAddressState,
			ProviderPrimaryAddressZip,
			ProviderPrimaryAddressFormatted,
			ProviderSecondaryAddressLine1,
			ProviderSecondaryAddressLine2,
			ProviderSecondaryAddressCity,
			ProviderSecondaryAddressState,
			ProviderSecondaryAddressZip,
			ProviderSecondaryAddressFormatted,
			ProviderSpecialty,
			ProviderTitle,
			ProviderPrimaryEmail,
			ProviderSecondaryEmail,
			ProviderCellPhone,
			ProviderFaxPhone,
			ProviderHomePhone,
			ProviderPagerPhone,
			ProviderRxPhone,
			ProviderWorkPhone,
			ProviderMiddleInitial,
			ProviderAKAFirstName,
			ProviderAKALastName,
			ProviderPermanentSignature,
			ProviderIdentifierNPI,
			ProviderIdentifierUPIN,
			ProviderSuffix,
			ProviderMainPhone,
			ProviderDEA,
			ProviderNotes,
			ProviderPracticeName,
			ProviderPersonNotes
		}

		public ProviderContentSource(): base()
		{
   		}

		/// <summary>
		/// Writes the fields into a writer owned by the caller, adding no enclosing element.
		/// </summary>
		public override void Load(XmlTextWriter inWriter, string prefix, ObjectContext context, string fieldsRequestedDocument, Guid providerUid, string data, string fieldParameters)
		{
			writer = inWriter;
			this.Prefix = prefix;
			// A context that is already set is kept, so later calls do not replace it.
			if (objectContext == null)
			{
				objectContext = context;
			}
			if (LoadData(objectContext, providerUid, fieldsRequestedDocument))
			{
				FormatElements();
			}

			// Clear References for GC.
			provider = null;
			person = null;
			specialty = null;
			defaultServiceSite = null;
		}

		/// <summary>
		/// Starts its own output and encloses the fields in a Provider element carrying the
		/// provider's PersonUid.
		/// </summary>
		public override void Load(ObjectContext context, string fieldsRequestedDocument, Guid providerUid, string data, string fieldParameters)
		{
			if (objectContext == null)
			{
				objectContext = context;
			}
			if (LoadData(objectContext, providerUid, fieldsRequestedDocument))
			{
				InitializeOutput();
				writer.WriteStartElement("Provider");
				writer.WriteAttributeString("ProviderUid", provider.PersonUid.ToString());
				FormatElements();
				writer.WriteEndElement();
			}

			// Clear References for GC.
			provider = null;
			person = null;
			specialty = null;
			defaultServiceSite = null;
		}

		/// <summary>
		/// Ends the output that was begun by Load.
		/// </summary>
		public override string Save()
		{
			// If writer is empty, no data was returned.
			if (writer == null)
			{
				return "";
			}

			// Complete Output
			return TerminateOutput();
		}

		/// <summary>
		/// Returns an empty list, so a provider offers no further objects to navigate to.
		/// </summary>
		public override List<Guid> Navigate(ObjectContext context, string fromRootObject, Guid fromUid, string querySpecification, RestrictedPatient restrictedPatientInfo)
		{
			return new List<Guid>();
		}

		/// <summary>
		/// Returns false when no provider is found for the uid, and the caller then writes nothing.
		/// </summary>
		private bool LoadData(ObjectContext context, Guid providerUid, string fields)
		{
			if (objectContext == null)
			{
				objectContext = context;
			}

            // On the context path, signatures are fetched on their own; otherwise they come from
            // the provider's relation.
            if (UseContextObjects)
            {
                // load the Provider object, if not found NULL is returned
                provider = objectContext.GetObjectFromTable<Provider>(providerUid, ObjectContext.LoadRules.IncludeOptional);
                if (provider == null)
                {
                    return false;
                }

                // Retrieve signatures from database and add to the context
                signatures = Neo.Core.ObjectContext.EntityMapFactory.CreateEntityList<ProviderSignature>();
                ProviderSignature signature = GetSignature(objectContext, providerUid, false);
                if (signature != null)
                {
                    signatures.Add(signature);
                }
                
                ProviderSignature permanentSignature = GetSignature(objectContext, providerUid, true);
                if (permanentSignature != null && (signature == null || 
                      signature.ProviderSignatureUid != permanentSignature.ProviderSignatureUid))
                {
                    signatures.Add(permanentSignature);
                }

            }
			else
			{
				// 1.  load the Provider object, if not found NULL is returned
				object[] parameters = { "@uid", providerUid };
				provider = objectContext.GetObject<Provider>("LoadProviderRPN", parameters);
				if (provider == null)
				{
					return false;
				}

				signatures = provider.ProviderSignatureProvider.RelatedEntityObjects;
			}

			person = provider.Person;
			claimFormatValues = provider.ClaimFormatValueProvider.RelatedEntityObjects;

            // Handle permanent signature
			if (Needs.ContainsKey("NeedsPermanentSignature"))
			{
				// Drops any answer cached by an earlier load, so the check below evaluates this
				// call's fields document.
				Needs.Remove("NeedsPermanentSignature");
			}
			NeedsPermanentSignature(fields);

			// Raise up Specialty
			if (!provider.IsDBNullValue("SpecialtyUid"))
			{
				specialty = provider.Specialty;  
			}

			// Raise up Default ServiceSite
			if (!provider.IsDBNullValue("DefaultServiceSiteUid"))
			{
				defaultServiceSite = provider.DefaultServiceSite;
			}

			return true;
		}

		/// <summary>
		/// Returns the most recently modified signature for the provider, restricted to permanent
		/// ones when getPermanent is set, or null if none matches.
		/// </summary>
		protected ProviderSignature GetSignature(ObjectContext context, Guid providerUid, bool getPermanent)
		{
			context.UnMarkAsLoaded(typeof(ProviderSignature));
			DynamicQualifier qualiferBuilder = new DynamicQualifier();

			// Add ProviderUid condition
			qualiferBuilder.AppendCondition("ProviderUid", providerUid);
			if (getPermanent)
				qualiferBuilder.AppendCondition("IsPermanentSignature", true);

			// Call the FetchSpecification - pass the Qualifier
			FetchSpecification<ProviderSignature> fetchSpecification = new FetchSpecification<ProviderSignature>(context);
			fetchSpecification.Qualifier = qualiferBuilder.Qualifer;
			fetchSpecification.SortOrderings = new PropertyComparer[]{new PropertyComparer("LastModifiedDate", SortDirection.Descending)};
			// Together with the descending sort, a limit of one leaves just the newest match.
			fetchSpecification.FetchLimit = 1;
			IEntityObjectList<ProviderSignature> signatures = fetchSpecification.GetObjects(false);

			if (signatures.Count > 0)
				return signatures[0];
			else 
				return null;
		}

		/// <summary>
		/// Elements are written only for values that are present; empty names, identifiers and
		/// missing addresses are skipped.
		/// </summary>
		protected void FormatElements()
		{
			//	Format Name...
			FormatName("Provider", person);

			//	Primary Address...
			if (person.Address1 != null)
			{
				FormatAddress("ProviderPrimary", person.Address1);
			}

			//	Secondary Address...
			if (person.Address2 != null)
			{
				FormatAddress("ProviderSecondary", person.Address2);
			}
		
			//	Format Phones....
			FormatPhoneAndEmail("Provider", person);

			FormatElement(FieldNames.ProviderNotes.ToString(), provider.Notes);
			FormatElement(FieldNames.ProviderPersonNotes.ToString(), person.Notes);

			// Specialty.....
			if ((specialty != null) && (specialty.Name != null) && (specialty.Name.Length > 0))
				FormatElement(FieldNames.ProviderSpecialty.ToString(), specialty.Name);

			//	ProviderPracticeName...
			if (defaultServiceSite != null)
			{
				// FormalName is preferred, and Name is used only when FormalName is null or empty.
				if (defaultServiceSite.FormalName != null && defaultServiceSite.FormalName.Length > 0)
				{
					FormatElement(FieldNames.ProviderPracticeName.ToString(), defaultServiceSite.FormalName);
				}
				else if (defaultServiceSite.Name != null && defaultServiceSite.Name.Length > 0)
				{
					FormatElement(FieldNames.ProviderPracticeName.ToString(), defaultServiceSite.Name);
				}
			}

			// Identifiers
			if (claimFormatValues != null && claimFormatValues.Count > 0)
			{
				// UPIN, NPI, DEA...
				bool needsDEA = true;
				bool needsNPI = true;
				bool needsUPIN = true;
				foreach (ClaimFormatValue claimFormatValue in claimFormatValues)
				{
					if ((claimFormatValue.Value == null) || (claimFormatValue.Value.Length < 1)) continue;
					if (needsDEA)
					{
						if (claimFormatValue.ClaimFormatValueTypeUid.Equals(SystemGuid.DEAClaimFormatValueTypeUid))
						{
							FormatElement(FieldNames.ProviderDEA.ToString(), claimFormatValue.Value);
							needsDEA = false;
						}
					}
					bool foundNPI = false;
					if (needsNPI)
					{
						if (claimFormatValue.ClaimFormatValueTypeUid.Equals(SystemGuid.NPIClaimFormatValueTypeUid))
						{
							FormatElement(FieldNames.ProviderIdentifierNPI.ToString(), claimFormatValue.Value);
							needsNPI = false;
							foundNPI = true;
						}
					}
					if (needsUPIN && !foundNPI)
					{
						if (claimFormatValue.ClaimFormatValueTypeUid.Equals(SystemGuid.UPINClaimFormatValueTypeUid))
						{
							FormatElement(FieldNames.ProviderIdentifierUPIN.ToString(), claimFormatValue.Value);
							needsUPIN = false;
						}
					}
					if (!needsDEA && !needsNPI && !needsUPIN)
					{
						break; // we have the one's we want.
					}
				}
			}

			//	ProviderPermanentSignature...
			List<string> signatureAttributes = new List<string>();
			// Here a null argument returns the answer LoadData cached, or true if nothing is
			// cached.
			if (signatures != null && signatures.Count > 0 && NeedsPermanentSignature(null))
			{
				var distinctSignature = signatures[0];
				// When there are several signatures, the newest permanent one wins; if none is
				// permanent, the entry read before sorting is kept.
				if (signatures.Count > 1)
				{
					signatures.Sort("LastModifiedDate", SortDirection.Descending);
					foreach (ProviderSignature itinialsig in signatures)
					{
						if (itinialsig.IsPermanentSignature)
						{
							distinctSignature = itinialsig;
							break;
						}
					}
				}

				// Clear the attribute array for re-use
				signatureAttributes.Clear();
				signatureAttributes.Add("ProviderName");
				signatureAttributes.Add(provider.Person.FullName);

				signatureAttributes.Add("Uid");
				signatureAttributes.Add(distinctSignature.ProviderSignatureUid.ToString());
				signatureAttributes.Add("Encoded");
				signatureAttributes.Add("true");	// binary base64
				signatureAttributes.Add("Format");
				if (distinctSignature.IsImage == true)
				{
					signatureAttributes.Add("bitmap");
				}
				else
				{
					signatureAttributes.Add("ink");
				}
				signatureAttributes.Add("Length");
				// Length is the raw byte count, not the Base64 length: 300 bytes give "300", while
				// the encoded text is 400 characters.
				signatureAttributes.Add(distinctSignature.Signature.Length.ToString());

				FormatElement(FieldNames.ProviderPermanentSignature.ToString(), System.Convert.ToBase64String(distinctSignature.Signature), signatureAttributes);
			}
		}

		/// <summary>
		/// A cached answer always wins. With null fields and no cached answer it returns true and
		/// caches nothing. Otherwise it caches whether fields contains Prefix plus the signature
		/// field name as a substring: for example, with Prefix "X", any occurrence of
		/// "XProviderPermanentSignature" gives true.
		/// </summary>
		private bool NeedsPermanentSignature(string fields)
		{
			bool needsPermanentSignature = false;
			if (Needs.TryGetValue("NeedsPermanentSignature", out needsPermanentSignature))
			{
				return needsPermanentSignature;
			}
			if (fields == null)
			{
				return true;
			}
			if (fields.Contains(Prefix + FieldNames.ProviderPermanentSignature.ToString()))
			{
				needsPermanentSignature = true;
			}
			Needs.Add("NeedsPermanentSignature", needsPermanentSignature);
			return needsPermanentSignature;
		}
	}
}
