/*
 * Gives fixed Guid keys a name, one public static readonly field per key, grouped by the list each
 * key belongs to. The groups cover attachment and note types, claim format value types, templates,
 * medication actions, frequencies, routes and units, superbill statuses, phone and visit types,
 * vitals and a few others. There is no method and no instance: each field is parsed once from its
 * string literal when the type is first initialized, and after that it is only read. Callers
 * compare a row's Guid against a field with == or pass the field as a key, which works because
 * Guid equality is by value.
 */
using System;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// Fixed row keys that the code names and the shipped data file uses.
    /// </summary>
    public static class SystemGuid
    {
        /// <summary>
        /// The Guid(string) constructor accepts these 32 hex digits in hyphenated form and ignores
        /// letter case, so a lowercase spelling parses to the same key. Every field is set in the
        /// type's static initializer. One malformed literal would make that constructor throw a
        /// FormatException there, after which every access to any SystemGuid field throws
        /// TypeInitializationException, not just the bad one. The fields are readonly because C#
        /// allows no const of type Guid.
        /// </summary>
        public static readonly Guid AttachmentType_CCDCDataExchangExport = new Guid("CFFFC5C6-8B0F-4195-8FC4-427D32A8641A");

        /// <summary>
        /// These are the two batch security keys. A field's value must stay equal to the key of its
        /// row in the shipped data; changing only this side leaves the name holding a key the data
        /// no longer has.
        /// </summary>
        public static readonly Guid BatchOwnerDataSecurityUid = new Guid("8D2D5214-8FA7-4778-9872-DDE5CCA67E03");
        public static readonly Guid BatchSecurityUid = new Guid("58C1564F-E04D-40E7-92E3-D8CAF3FB4F57");

        /// <summary>
        /// Seven claim format value type keys, one per identifier kind named in each field. Code
        /// that decides which identifier a value holds compares its type Guid with these, so a new
        /// identifier kind needs both a new data row and a new field here before code can name it.
        /// </summary>
        public static readonly Guid BCBSProviderIDClaimFormatValueTypeUid = new Guid("CAE10BEE-79F6-4DAA-A111-ADB73BE45B5E");
        public static readonly Guid DEAClaimFormatValueTypeUid = new Guid("B3F15E27-C1E3-4855-B5A2-99D9AFB95069");
        public static readonly Guid ETINClaimFormatValueTypeUid = new Guid("C2E01915-60C0-46C7-99C5-F5B7A57D1348");
        public static readonly Guid MedicaidProviderIDClaimFormatValueTypeUid = new Guid("54297C7F-A802-4180-BA36-CA22474B8B34");
        public static readonly Guid MedicareProviderNumberClaimFormatValueTypeUid = new Guid("88507839-8058-427B-A419-A4D5BD96464F");
        public static readonly Guid NPIClaimFormatValueTypeUid = new Guid("6C754F11-16A0-43DF-B5B5-D29ED880EAFB");
        public static readonly Guid UPINClaimFormatValueTypeUid = new Guid("A0735C4C-65B5-4106-ACD8-ACAEE841D14C");

        /// <summary>
        /// Three clinical note type keys. General and GeneralCC are different values, so a test
        /// against one never matches the other, and code meaning both must compare against both.
        /// </summary>
        public static readonly Guid ClinicalNoteType_General = new Guid("BB4F5E2F-8899-488C-8527-C2B9AD28D3FF");
        public static readonly Guid ClinicalNoteType_GeneralCC = new Guid("74010E0B-120C-4340-9F2C-66C39447D609");
        public static readonly Guid ClinicalNoteType_Order = new Guid("B47CB703-E7E9-49B8-BC90-C7EDC82C4B9B");

        /// <summary>
        /// Two default template keys, the patient welcome email and the one named
        /// DefaultRPNTemplate. They are separate rows from the three portal templates below, each
        /// with its own value.
        /// </summary>
        public static readonly Guid DefaultPatientWelcomeEmailTemplate = new Guid("E4F87B3F-5D54-48C4-88FC-702E3EAD3CE6");
        public static readonly Guid DefaultRPNTemplate = new Guid("963D435F-5C77-4683-8289-C0BC6B90DD29");

        /// <summary>
        /// Three default portal email template keys, for change password, message notification and
        /// welcome. The portal welcome key is a different value from
        /// DefaultPatientWelcomeEmailTemplate above, so picking one over the other selects a
        /// different row.
        /// </summary>
        public static readonly Guid DefaultPortalChangePasswordEmailTemplate = new Guid("9B69B5B8-A1CC-4DCB-970C-1DE78024AF01");
        public static readonly Guid DefaultPortalMessageNotificationEmailTemplate = new Guid("10CC9023-FA19-49A2-9C9C-48E512DD15CE");
        public static readonly Guid DefaultPortalWelcomeEmailTemplate = new Guid("8DD101C5-767B-41E5-B31E-54051483CF75");

        /// <summary>
        /// Two discontinue reason keys, Reaction and Refilled, each its own row.
        /// </summary>
        public static readonly Guid DiscontinueReason_Reaction = new Guid("9429C22C-7E18-41EB-A04D-50843659498E");
        public static readonly Guid DiscontinueReason_Refilled = new Guid("6A867CE7-C6CE-4A08-A370-4B4DAA2ECA9D");

        /// <summary>
        /// Nine tile keys sharing the Fnd prefix, one per tile named in the field. They are plain
        /// fields rather than an enum, so nothing here enumerates them; code that needs all nine
        /// must name each one.
        /// </summary>
        public static readonly Guid FndCCHPITileUid = new Guid("81795D08-4D8E-45E6-824F-E0BE4087B690");
        public static readonly Guid FndDefaultDxTileUid = new Guid("653AB0F2-BAFF-480A-8FD5-DA7C78489E68");
        public static readonly Guid FndPhysicalExamTileUid = new Guid("7C7CCC8E-EE2D-4F0D-BA5C-B1A3D7FEEABA");
        public static readonly Guid FndPlanTileUid = new Guid("42898FB4-262D-47A7-8961-06FF80D595C0");
        public static readonly Guid FndROSTileUid = new Guid("60884362-72EB-421C-9ED9-CAF3A9F1A280");
        public static readonly Guid FndServicesOrderedTileUid = new Guid("48A6A3A0-8B87-438E-BCB5-B76882294BCE");
        public static readonly Guid FndServicesPerformedTileUid = new Guid("BCD77CDE-D8F6-4CDA-A9CE-514836AA4694");
        public static readonly Guid FndVisitDiagnosisTileUid = new Guid("BFE57BC2-AC70-4458-911B-1B784150F30B");
        public static readonly Guid FndVitalsTileUid = new Guid("C9324564-6597-437A-83EF-F8BDCFDB744D");

        /// <summary>
        /// Three history group keys. Renaming a field in this class changes only the code that
        /// refers to it; the data matches the Guid value, never the field name.
        /// </summary>
        public static readonly Guid HistoryGroup_ANSWERGOUP_REACTION = new Guid("6D67EFA5-3291-4E8B-B640-CB14B7E1536A");
        public static readonly Guid HistoryGroupDrugAllergy = new Guid("063ACBFB-3B59-48C6-AF2C-FA8CA867CF05");
        public static readonly Guid HistoryGroupImmunizationHistory = new Guid("A9389FD4-4DF6-41BE-B7B1-3349A8758FDF");

        /// <summary>
        /// Two disclosure reason keys, one for a complete chart summary and one for release to the
        /// patient.
        /// </summary>
        public static readonly Guid ListDisclosureReasonCompleteChartSummary = new Guid("3FD7197A-BDE7-4D78-AF59-4ED3A713303B");
        public static readonly Guid ListDisclosureReasonReleasedToPatient = new Guid("6A037BF7-FD10-41B8-8100-457E41C7210E");

        /// <summary>
        /// Two integration partner keys, each named by the partner as written in the field.
        /// </summary>
        public static readonly Guid ListIntegrationPartnerConnectiveRxRTPSUid = new Guid("1DE04BDB-920B-428B-93D2-C3D7E64D27A2");
        public static readonly Guid ListIntegrationPartnerRxCouponUid = new Guid("FDACA0DF-2892-4ECD-934D-72521801EC3C");

        /// <summary>
        /// Ten superbill status keys, one per status named after the underscore. A status check is
        /// an equality test against one of these. For example, a status Guid equal to
        /// ListSuperbillStatus_Filed fails a test against ListSuperbillStatus_Refiled because the
        /// two are distinct values, so code that treats both as filed must test each one.
        /// </summary>
        public static readonly Guid ListSuperbillStatus_ClaimVoidFailed = new Guid("C46D4945-7BE5-4AF0-A8CF-E506838357F1");
        public static readonly Guid ListSuperbillStatus_Complete = new Guid("10BE5F99-FF25-4CEA-842C-8CB0DD324CA2");
        public static readonly Guid ListSuperbillStatus_ERA_Claim_Rejected = new Guid("596D9BE0-0DAB-4752-A328-E673208F3800");
        public static readonly Guid ListSuperbillStatus_Filed = new Guid("52E4A1AA-04E8-452E-8EF0-432B7B31B450");
        public static readonly Guid ListSuperbillStatus_Pending_Patient_Payment = new Guid("296D0B44-501B-4127-AD9F-AC50F6FF2CC9");
        public static readonly Guid ListSuperbillStatus_Preliminary = new Guid("6C360F76-E7FA-4C3F-A9F9-DC4435A41B56");
        public static readonly Guid ListSuperbillStatus_Ready_to_Review = new Guid("7D3B2810-DAC9-4A98-B636-386022B9F1E4");
        public static readonly Guid ListSuperbillStatus_Ready_to_Submit = new Guid("4B0F747F-1EEB-4156-8DE4-255DDAE9EEB9");
        public static readonly Guid ListSuperbillStatus_Refiled = new Guid("5A0F44C4-F2C0-4118-A80A-EB2127DE715A");
        public static readonly Guid ListSuperbillStatus_Rejected = new Guid("04588C6E-5B14-488C-A185-CBA2E0FB7BEB");

        /// <summary>
        /// Fourteen medication action keys, named by the verb after the underscore. Verbs that read
        /// alike, such as Give and Administer, still have different values, so each matches only
        /// its own row.
        /// </summary>
        public static readonly Guid MedicationAction_Administer = new Guid("0C2653D1-E4AC-491F-9029-83AB385B81D8");
        public static readonly Guid MedicationAction_Apply = new Guid("66C5763E-24EC-455C-A113-500100671635");
        public static readonly Guid MedicationAction_Chew = new Guid("668D02A9-7D46-48FE-8BDD-2B6D87AABD6F");
        public static readonly Guid MedicationAction_Give = new Guid("D540F8E4-F6A0-44E3-BF33-9CCBCFF9F064");
        public static readonly Guid MedicationAction_Infuse = new Guid("EB930C28-C025-4121-B829-06F315AC4E6A");
        public static readonly Guid MedicationAction_Inhale = new Guid("072E3CAB-6D01-4EBD-98AB-C8134C73F1E6");
        public static readonly Guid MedicationAction_Inject = new Guid("D24D3100-DD05-4654-B986-DB2D8C6D975C");
        public static readonly Guid MedicationAction_Insert = new Guid("2526B53F-BE50-404C-8094-2270A837E6B5");
        public static readonly Guid MedicationAction_Instill = new Guid("F10DEBD1-142B-495D-8CE1-FB08529CECE9");
        public static readonly Guid MedicationAction_Spray = new Guid("B732F589-DECE-42E0-947C-4F3C1C54C9E1");
        public static readonly Guid MedicationAction_Suck = new Guid("5A775EBB-5E42-4D51-9CA3-2BE7BE7556C0");
        public static readonly Guid MedicationAction_Swallow = new Guid("D21CCD59-D78B-4929-8AAC-042B321052DE");
        public static readonly Guid MedicationAction_Take = new Guid("DEB90977-82AC-4639-8433-1E4E697650DC");
        public static readonly Guid MedicationAction_Use = new Guid("2F8F8E90-4564-4F6B-BAFB-84D2C4A3A1E0");

        /// <summary>
        /// Twenty-five medication frequency keys, with the part after the underscore written in
        /// lowercase exactly as it appears. The name is a C# identifier only; which row a field
        /// selects is fixed by its literal, not by that suffix.
        /// </summary>
        public static readonly Guid MedicationFrequency_ac = new Guid("A782ACA0-94AC-4CE5-B1E2-B9C7AFB6CECD");
        public static readonly Guid MedicationFrequency_achs = new Guid("338A14EA-618F-4556-BBD5-BCE166EF4351");
        public static readonly Guid MedicationFrequency_bid = new Guid("438D063D-43AC-45EA-AA18-A6638DDD5D1C");
        public static readonly Guid MedicationFrequency_biw = new Guid("FE1BEEDF-0B41-4A65-875D-FD0D3FB4E7C0");
        public static readonly Guid MedicationFrequency_hs = new Guid("D1E075C6-CB80-4EEE-9A32-AE1904A901A2");
        public static readonly Guid MedicationFrequency_pc = new Guid("C9D71DC2-7D0A-416B-A898-F39D3B78373F");
        public static readonly Guid MedicationFrequency_q12h = new Guid("6D51DCE7-7804-44ED-942C-948315D25299");
        public static readonly Guid MedicationFrequency_q2h = new Guid("9D97DF00-D956-4F90-9A5D-3F54FF43DE22");
        public static readonly Guid MedicationFrequency_q34h = new Guid("83467DC2-E2B9-4A7D-A44E-54B3FD54DDFE");
        public static readonly Guid MedicationFrequency_q46h = new Guid("8451E1E4-C0CD-4AC9-916C-19DFD96840D1");
        public static readonly Guid MedicationFrequency_q4h = new Guid("8FF69785-12ED-494B-BF7D-06B41A98D650");
        public static readonly Guid MedicationFrequency_q68h = new Guid("ED4877C1-AC3B-43D2-8CBD-E90D5D1126FA");
        public static readonly Guid MedicationFrequency_q72h = new Guid("C03D5622-ACC2-4197-B39A-326336587C84");
        public static readonly Guid MedicationFrequency_qam = new Guid("C435BBB2-E57E-48A4-986C-E5B24258DE49");
        public static readonly Guid MedicationFrequency_qd = new Guid("6DC9F437-552D-4CD0-AD9D-2C54CE36FF9D");
        public static readonly Guid MedicationFrequency_qh = new Guid("086443EE-22A4-4FD3-9076-1385BD7C8C69");
        public static readonly Guid MedicationFrequency_qhs = new Guid("A635189E-05DC-43EA-AE18-629AC0EC5B30");
        public static readonly Guid MedicationFrequency_qid = new Guid("DDAA4849-5B78-464A-9DC0-18993903FCE4");
        public static readonly Guid MedicationFrequency_qod = new Guid("58F03FDE-FC0D-489F-B8B4-D815CC85FB6A");
        public static readonly Guid MedicationFrequency_qpm = new Guid("3EFBF631-6319-484B-BBAC-65E4E6584BF7");
        public static readonly Guid MedicationFrequency_qs = new Guid("5E48E672-3D43-442E-92DA-471F14F07F3F");
        public static readonly Guid MedicationFrequency_qw = new Guid("740EF223-F0B4-4FD6-AA56-40A43342F2B3");
        public static readonly Guid MedicationFrequency_tid = new Guid("63CB6DCC-9F31-4518-805C-6456F843AC0E");
        public static readonly Guid MedicationFrequency_tiw = new Guid("EAB9EAED-A65B-48FC-A367-BBEA86D7A1E1");
        public static readonly Guid MedicationFrequency_ud = new Guid("1D65AD03-E063-4416-9EE6-752F90C0E65E");

        /// <summary>
        /// Twelve keys under MedicationPRNReason, each named by the complaint after the For prefix.
        /// ForNausea and ForNauseaVomiting are two separate keys, so neither stands in for the
        /// other in a comparison.
        /// </summary>
        public static readonly Guid MedicationPRNReason_ForAnxiety = new Guid("63DEA976-A61B-4BFD-87A3-D8795443C333");
        public static readonly Guid MedicationPRNReason_ForBackPain = new Guid("80612295-82C6-4526-9833-A86CA85AD8E9");
        public static readonly Guid MedicationPRNReason_ForBloodPressure = new Guid("A0C971AF-2460-478E-B4AE-DE55A09B473D");
        public static readonly Guid MedicationPRNReason_ForConstipation = new Guid("05848A0C-E431-4BD2-9EA7-51B8FFFA4FC1");
        public static readonly Guid MedicationPRNReason_ForDiarrhea = new Guid("D6BAEC4E-097E-478B-87DB-A65C3557C2A6");
        public static readonly Guid MedicationPRNReason_ForFever = new Guid("9FA19C01-C0CB-4E9A-AF24-37303AA78890");
        public static readonly Guid MedicationPRNReason_ForHeadache = new Guid("FE90FA79-9EBD-4958-9488-58554164666B");
        public static readonly Guid MedicationPRNReason_ForHeartburn = new Guid("3F190FF9-163B-4342-9CF3-026D8291BAC3");
        public static readonly Guid MedicationPRNReason_ForNausea = new Guid("438FB07F-6B0A-4DE4-8D91-2E2D91F134BB");
        public static readonly Guid MedicationPRNReason_ForNauseaVomiting = new Guid("78040838-2233-4B17-9E77-08E7A1A22B24");
        public static readonly Guid MedicationPRNReason_ForPain = new Guid("01D9D905-89AA-458C-AC5A-7FF117D74393");
        public static readonly Guid MedicationPRNReason_ForSwelling = new Guid("4A28F7FF-963B-4E23-B609-2FC205C6A446");

        /// <summary>
        /// Forty-one medication route keys. Alongside the specific routes, the list holds catch-all
        /// names such as Combination and Misc, which are ordinary keys like the rest. This class
        /// gives them no special handling, so any fallback to them is up to the caller.
        /// </summary>
        public static readonly Guid MedicationRoute_Buccal = new Guid("B38A845C-6301-49F9-888A-83EF9320E142");
        public static readonly Guid MedicationRoute_Combination = new Guid("695BC722-01EF-4FB7-913D-41D188BCA594");
        public static readonly Guid MedicationRoute_Dental = new Guid("FF8D5162-F53B-49F2-8943-6F1CD44F6DC0");
        public static readonly Guid MedicationRoute_Epidural = new Guid("9C94C2A6-2845-40F9-8B55-E847960D4D9B");
        public static readonly Guid MedicationRoute_Hemodialysis = new Guid("93505A8B-09F1-447C-A0B9-D8A6F4CAF308");
        public static readonly Guid MedicationRoute_Implant = new Guid("FC4FC8BF-C636-48B1-A2E1-23548F94F8CE");
        public static readonly Guid MedicationRoute_Inhalation = new Guid("8489A6FB-529B-470E-AD6C-D6B97F4D66D6");
        public static readonly Guid MedicationRoute_Injection = new Guid("53E0CF12-E2E8-44A1-A46A-F93BFE692493");
        public static readonly Guid MedicationRoute_IntraArterial = new Guid("DAF5B551-E41F-4EF4-9A73-FD533D2A4650");
        public static readonly Guid MedicationRoute_IntraArticular = new Guid("A9BD67A9-9011-4E5D-8F11-75DCCFF35AD5");
        public static readonly Guid MedicationRoute_Intracavernosal = new Guid("E052A85A-7AB3-41F9-B83C-D55E3091F83B");
        public static readonly Guid MedicationRoute_Intradermal = new Guid("E65D7C6D-55DD-4F7E-B6E5-DD3321333080");
        public static readonly Guid MedicationRoute_Intramuscular = new Guid("EBE0E333-B875-4CBE-B176-EAED6ED39367");
        public static readonly Guid MedicationRoute_Intraocular = new Guid("40EE9061-C533-42C4-9E47-70C07D047BD9");
        public static readonly Guid MedicationRoute_Intraperitoneal = new Guid("DB7B9663-09AD-4AF5-BE64-3E855A6428E9");
        public static readonly Guid MedicationRoute_Intrapleural = new Guid("C0994F04-C9EF-43D1-B96D-76158EE63C25");
        public static readonly Guid MedicationRoute_Intrathecal = new Guid("E0420C94-D341-46FE-A816-3EEEEA33633C");
        public static readonly Guid MedicationRoute_Intratracheal = new Guid("6D6B2917-26F2-46FF-9513-67EF306186C2");
        public static readonly Guid MedicationRoute_Intrauterine = new Guid("39A0A99A-0D07-43D0-920B-D3F3F1ED7DB2");
        public static readonly Guid MedicationRoute_Intravenous = new Guid("CADE1745-8647-478B-97E3-A08F4A4130EC");
        public static readonly Guid MedicationRoute_Intravesical = new Guid("FA9E11FE-3B2C-4DA3-9D38-4E6F5876BE26");
        public static readonly Guid MedicationRoute_InVitro = new Guid("B613C396-780A-4BF5-8490-6AA2EB2F4D75");
        public static readonly Guid MedicationRoute_Irrigation = new Guid("FD43DB6B-98C5-42A5-895F-0F4D2B534379");
        public static readonly Guid MedicationRoute_Misc = new Guid("2B47E446-F957-4F0B-A673-B66D0711C460");
        public static readonly Guid MedicationRoute_MucousMembrane = new Guid("033137BA-C76C-4FF4-BFEC-4F62BCA065A3");
        public static readonly Guid MedicationRoute_Nasal = new Guid("018ED2AC-006F-4255-8F4D-C7D23896BCED");
        public static readonly Guid MedicationRoute_Ophthalmic = new Guid("544D11C3-97EC-4A0A-8C6E-AD6EDC7799CB");
        public static readonly Guid MedicationRoute_Oral = new Guid("EE3BDA2F-331A-4D15-A970-B0E873B045A6");
        public static readonly Guid MedicationRoute_Otic = new Guid("9AE1BF71-6955-46C6-A8CD-EEAA1D0754D7");
        public static readonly Guid MedicationRoute_Percutaneous = new Guid("3B095863-6CF2-447B-A59F-5267749FB3BE");
        public static readonly Guid MedicationRoute_Perfusion = new Guid("C30B0B5E-B2DC-47D3-9D0E-306B49F496E2");
        public static readonly Guid MedicationRoute_Periodontal = new Guid("6AB3BB7B-D878-47AE-A5D1-424C0DEDC0D6");
        public static readonly Guid MedicationRoute_Rectal = new Guid("79F27F95-53FD-4E26-9F32-88C552D077E7");
        public static readonly Guid MedicationRoute_Subcutaneous = new Guid("9944D4A6-D64F-47E0-BC3B-5D44408B761C");
        public static readonly Guid MedicationRoute_Subdermal = new Guid("06F32E2C-6624-407A-B206-D22D0E842881");
        public static readonly Guid MedicationRoute_Sublingual = new Guid("0150EA4E-42E8-4EE5-850F-A9D4B5BE9A80");
        public static readonly Guid MedicationRoute_Topical = new Guid("29EB7555-0431-4D59-B459-6E967E2A7080");
        public static readonly Guid MedicationRoute_Transdermal = new Guid("65DDE80A-9B71-4F67-8E23-E410717E35A9");
        public static readonly Guid MedicationRoute_Translingual = new Guid("36250451-BA69-4D54-A0D6-5FA52F1A9975");
        public static readonly Guid MedicationRoute_Urethral = new Guid("279ECA49-CF55-4954-A7C9-6EC6002771E3");
        public static readonly Guid MedicationRoute_Vaginal = new Guid("79103B6A-9126-4AD3-A0E7-1E43BD0D5D72");

        /// <summary>
        /// Sixteen medication unit keys. Unit and UnitDose are distinct keys. MedicationUnit_Spray
        /// here and MedicationAction_Spray above belong to different lists and have different
        /// values, so they cannot be swapped.
        /// </summary>
        public static readonly Guid MedicationUnit_Application = new Guid("DA58A7D7-BFEB-415D-91BA-72052ACB32F1");
        public static readonly Guid MedicationUnit_Capsules = new Guid("BC940255-8CF6-4840-9A44-9BE77387A503");
        public static readonly Guid MedicationUnit_Drops = new Guid("C639CC10-8A3A-45B1-AE30-B15B05C39D4B");
        public static readonly Guid MedicationUnit_Grams = new Guid("31675C58-C5B9-40A9-97D1-44AD208CB6C4");
        public static readonly Guid MedicationUnit_Micrograms = new Guid("8DA143A2-E8F2-40B7-93EE-9E171CC542DF");
        public static readonly Guid MedicationUnit_Milligrams = new Guid("D81A54D8-74E9-49FF-9FFA-913E5959E5AE");
        public static readonly Guid MedicationUnit_Milliliters = new Guid("4323F925-6AE5-4953-BD66-307A22E2E4DF");
        public static readonly Guid MedicationUnit_Oz = new Guid("1C480A6D-3E28-42FF-A2EF-14FCD25A1E10");
        public static readonly Guid MedicationUnit_Puffs = new Guid("ED543736-9388-4CE4-8845-4B738AD247AF");
        public static readonly Guid MedicationUnit_Spray = new Guid("90CD83E3-F12A-4E78-9FE9-7089E9EF513D");
        public static readonly Guid MedicationUnit_Suppository = new Guid("22F78737-6FA0-43A0-93AC-BF1A2E187F18");
        public static readonly Guid MedicationUnit_Tablespoons = new Guid("55830140-30D8-41F7-81C1-A27AF5405AFC");
        public static readonly Guid MedicationUnit_Tablets = new Guid("2895ED53-6DC3-4C9C-9C63-E513F01D7572");
        public static readonly Guid MedicationUnit_Teaspoons = new Guid("015A6BC2-1772-45D4-9095-05B03F542EEA");
        public static readonly Guid MedicationUnit_Unit = new Guid("2702A9DE-8857-4745-A53A-B903F30ABD8B");
        public static readonly Guid MedicationUnit_UnitDose = new Guid("7ACA303C-4496-41C8-8138-70D667619260");

        /// <summary>
        /// Six keys that share no group prefix: a queue status for eRx transmission, Everyone, a
        /// facility portal message type, message security, a refill response message subtype and a
        /// transmission configuration. Each stands alone, and their order here carries no meaning.
        /// </summary>
        public static readonly Guid eRxQueueForTransmissionStatusUid = new Guid("D5CFFB92-2740-4995-9069-A79AE0307407");
        public static readonly Guid Everyone = new Guid("567EA804-EA51-496E-A0A7-F9012BE587C0");
        public static readonly Guid FacilityPortalMessageType = new Guid("BCE83903-5732-4A8B-98C9-C6461E0FEDB2");
        public static readonly Guid MessageSecurityUid = new Guid("C5C1BB25-D4DE-41A3-B333-3EFCEC75B1BE");
        public static readonly Guid RxRefillResponseMessageSubType = new Guid("08A363E8-38DB-4DE8-AF99-E06CFA9C9D07");
        public static readonly Guid TransmissionConfigurationSpecialtyPatientOnboard = new Guid("857F7D57-5105-4F91-9D37-D87E6E097981");

        /// <summary>
        /// Five sub message type keys for patient questions, one per topic in the field name:
        /// appointment, billing, demographics, general and Rx.
        /// </summary>
        public static readonly Guid PatientAppointmentQuestionSubMessageType = new Guid("E4FCA321-70AC-4BEA-8B8A-7F639A6B71EA");
        public static readonly Guid PatientBillingQuestionSubMessageType = new Guid("5D7C4130-8A5B-44B4-8538-BC899304CB6F");
        public static readonly Guid PatientDemographicsQuestionSubMessageType = new Guid("E9AE8467-7178-4073-B5CD-5F3BE3BABE47");
        public static readonly Guid PatientGeneralQuestionSubMessageType = new Guid("F7F8D60E-53ED-4C13-AA9E-133A0DD3B30F");
        public static readonly Guid PatientRxQuestionSubMessageType = new Guid("D0D8FCA6-B631-4342-829B-386BDF4433DD");

        /// <summary>
        /// Four phone type keys. TextCell is its own type, separate from Work and Office, so a test
        /// for one phone type never matches a number of another type.
        /// </summary>
        public static readonly Guid PhoneType_Fax = new Guid("6C10130C-0095-475E-85D0-C2ECACDD5442");
        public static readonly Guid PhoneType_Office = new Guid("D1E63FDA-34EA-418D-A04E-4E51EE515F44");
        public static readonly Guid PhoneType_TextCell = new Guid("8B8DA724-4263-49DA-86E5-7357DDD954ED");
        public static readonly Guid PhoneType_Work = new Guid("5C58F4C7-B081-41EE-B991-B849AB3E7FEA");

        /// <summary>
        /// Seven product parameter keys: five for the facility portal, one for routing patient
        /// portal messages by service site and one for the practice from-email. This class holds
        /// only the keys; no limit, extension list or address named here has its value in this
        /// file.
        /// </summary>
        public static readonly Guid ProductParameter_FacilityPortal_AllowedAttachmentExtensions = new Guid("16281D08-FAFE-41F7-B148-0149142BEA01");
        public static readonly Guid ProductParameter_FacilityPortal_AttachmentNumberLimit = new Guid("F10D0716-5A90-4C38-91CF-7CDB9E5BBC2D");
        public static readonly Guid ProductParameter_FacilityPortal_AttachmentSizeLimit = new Guid("EA0F1A9F-7566-4263-9C70-6F2C41B97116");
        public static readonly Guid ProductParameter_FacilityPortal_ClinicalSummaryFormattingModels = new Guid("7AC54D21-DA23-4836-AB03-43FAD0A21E78");
        public static readonly Guid ProductParameter_FacilityPortal_UserAndUserGroup = new Guid("2CD90FDD-4F42-45A8-9F8C-D29B9D9AD44D");
        public static readonly Guid ProductParameter_PatientPortalRouteMessagesByServiceSite = new Guid("BA5D6DF9-8124-4A90-94C3-2FE739597F1C");
        public static readonly Guid ProductParameter_Practice_From_Email = new Guid("EFBB66F7-AFBB-421D-8A99-697D36FF5625");

        /// <summary>
        /// Five visit type keys: Lab, Private, Refill, RxChange and StrikeOut.
        /// </summary>
        public static readonly Guid VisitType_Lab = new Guid("302C979E-C904-4F8D-9366-852825C28413");
        public static readonly Guid VisitType_Private = new Guid("6C6290CA-534B-4AA9-86DA-675C3256D450");
        public static readonly Guid VisitType_Refill = new Guid("498CE770-85FC-4778-B6B9-54E6D25FA496");
        public static readonly Guid VisitType_RxChange = new Guid("F76542C8-F4B1-41DC-BB86-08516D34CB72");
        public static readonly Guid VisitType_StrikeOut = new Guid("C2462EA7-8CA9-41DB-BBD2-FDD27641212D");

        /// <summary>
        /// Twelve vital keys. Metric and plain forms are separate keys: Vital_MetricTemp and
        /// Vital_Temperature differ, so code reading a temperature must test for the one it means,
        /// or for both. Blood pressure has two metric keys numbered 1 and 2, and heart rate has
        /// only Vital_Heart_Rate_1.
        /// </summary>
        public static readonly Guid Vital_BMI = new Guid("43839BA2-6D04-4F57-B0E5-847650D10668");
        public static readonly Guid Vital_HeadCircumference = new Guid("08CCFD92-4ADF-4596-8D78-9C3D6ACC10DB");
        public static readonly Guid Vital_Heart_Rate_1 = new Guid("11E10C37-094C-4022-9B78-DE34E2D1DA50");
        public static readonly Guid Vital_MetricBloodPressure1 = new Guid("47A7CA22-83BE-409C-BDB7-D47603045E2D");
        public static readonly Guid Vital_MetricBloodPressure2 = new Guid("500A7EA7-6BBC-45B0-A042-485F95EEC0B5");
        public static readonly Guid Vital_MetricHeight = new Guid("D4D5BD03-48BF-4C38-B957-2E72BD65F79E");
        public static readonly Guid Vital_MetricTemp = new Guid("13981B41-DA1E-40E2-9605-2430C0E3203B");
        public static readonly Guid Vital_MetricWeight = new Guid("461F8F25-2D56-49F1-90BA-95973B82C8D3");
        public static readonly Guid Vital_RR = new Guid("2830C405-116F-47A2-9B1F-3403787D7CE1");
        public static readonly Guid Vital_SpO2 = new Guid("ECFAB214-3DB5-4E39-8950-0C6581276454");
        public static readonly Guid Vital_Temperature = new Guid("F42CFDCC-E0EF-47FF-B62F-49718BF8A240");
        public static readonly Guid Vital_WaistMeasure = new Guid("6E9858CE-F130-4BC5-AF9F-2687B0891FEC");
    }
}
