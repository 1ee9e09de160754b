/*
 * Parses a free-text prescription direction such as "Take 1 tablet by mouth twice daily as needed
 * for pain." into its parts and maps each recognised part to a normalized value. Nested classes
 * hold phrase tables for eight parts: action, dosage quantity, unit, route, frequency, as-needed
 * marker, as-needed reason and trailing period. When the service type is first used, their keys
 * are joined into one anchored, case-insensitive pattern with one capture group per part, in that
 * fixed order. InstructionPrnRouteFromParser compacts the input and runs the pattern, then copies
 * each trimmed capture into the DTO. It then looks that same capture up in the table that produced
 * it to get the normalized id or value. The tables are shared static state that the shown code
 * only reads, and any input the whole pattern does not cover yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using cyviRix.Prm.BusinessObject;

namespace cyviRix.FrameworkBO.Services.NCPDP
{
  /// <summary>
  /// Holds no instance state; the pattern and every phrase table are static, built once when the
  /// type is first used, and shared by all instances.
  /// </summary>
  public class RxParseDirectionService : IRxParseDirectionService
  {

    /// <summary>
    /// Builds one pattern anchored at both ends with eight capture groups in fixed order: action,
    /// dosage, unit, route, frequency, marker, reason, end text. The keys are already
    /// regex-escaped, so they are joined as they are. In groups 1 to 4 each alternative ends with a
    /// literal space, frequency alternatives have none, and marker and reason alternatives each
    /// start with one, so "take 1 tablet po bid as needed for pain." fits. Only dosage and
    /// frequency are required. Aggregate throws on an empty sequence, so every table must keep at
    /// least one entry.
    /// </summary>
    private static Regex _regex = new Regex("^(" +
                                        Action.Phrases.Keys.Aggregate((a, b) => a + " |" + b) + " )?(" +
                                        Dosage.Phrases.Keys.Aggregate((a, b) => a + " |" + b) + " )(" +
                                        MedicationUnit.Phrases.Keys.Aggregate((a, b) => a + " |" + b) + " )?(" +
                                        MedicationRoute.Phrases.Keys.Aggregate((a, b) => a + " |" + b) + " )?(" +
                                        MedicationFrequency.Phrases.Keys.Aggregate((a, b) => a + "|" + b) + ")( " +
                                        Prn.Phrases.Aggregate((a, b) => a + "| " + b) + ")?( " +
                                        MedicationPRNReason.Phrases.Keys.Aggregate((a, b) => a + "| " + b) + ")?(" +
                                        EndText.Phrases.Aggregate((a, b) => a + "|" + b) + ")?$",
                                            RegexOptions.Compiled | RegexOptions.IgnoreCase);

    /// <summary>
    /// Returns null for empty input or for any text the pattern does not cover from start to end.
    /// Otherwise it returns a DTO whose raw fields hold the trimmed captured text, or null where a
    /// part is absent, and whose normalized fields come from the tables. Groups 2 and 5 are
    /// required, so a returned DTO always has DosageQuantity and Frequency set.
    /// </summary>
    public RxParseDirectionDto InstructionPrnRouteFromParser(string directions)
    {
      // The pattern allows exactly one space between parts, so a run of spaces between words would
      // otherwise stop a match. The empty check below tests the compacted value, not the raw
      // argument.
      directions = SIGDetail.CompactWhitespaces(directions);

      // Checked after compaction, so a value that compacts to an empty string returns null without
      // running the pattern.
      if (string.IsNullOrEmpty(directions))
      {
        return null;
      }

      // With ^ and $ and no Multiline option, a match has to start at index 0 and run to the end.
      // The required dosage group also rules out an empty match, so this collection holds either
      // zero or one match.
      var results = _regex.Matches(directions);

      // A count of zero means some word or some spacing fell outside the tables; the method then
      // reaches the null return below.
      if (results.Count == 1)
      {
        // For "Take 1 tablet by mouth twice daily as needed for pain." the groups are "Take ", "1
        // ", "tablet ", "by mouth ", "twice daily", " as needed", " for pain" and ".", which trim
        // to the raw fields. Each normalized lookup lowercases, trims and escapes the capture the
        // same way the keys were escaped. So "Take " yields MedicationAction_Take, "1 " yields
        // "1", "by mouth " the oral route, "twice daily" the bid frequency and " for pain" the
        // pain reason. An absent optional group gives Guid.Empty, or null for dosage.
        var converted = new RxParseDirectionDto
        {
          Action = !string.IsNullOrEmpty(results[0].Groups[1].Value) ? results[0].Groups[1].Value.Trim() : null,
          DosageQuantity = !string.IsNullOrEmpty(results[0].Groups[2].Value) ? results[0].Groups[2].Value.Trim() : null,
          DosageUnit = !string.IsNullOrEmpty(results[0].Groups[3].Value) ? results[0].Groups[3].Value.Trim() : null,
          Route = !string.IsNullOrEmpty(results[0].Groups[4].Value) ? results[0].Groups[4].Value.Trim() : null,
          Frequency = !string.IsNullOrEmpty(results[0].Groups[5].Value) ? results[0].Groups[5].Value.Trim() : null,
          Prn = !string.IsNullOrEmpty(results[0].Groups[6].Value) ? results[0].Groups[6].Value.Trim() : null,
          PRNReason = !string.IsNullOrEmpty(results[0].Groups[7].Value) ? results[0].Groups[7].Value.Trim() : null,
          EndText = !string.IsNullOrEmpty(results[0].Groups[8].Value) ? results[0].Groups[8].Value.Trim() : null,
          NormalizedActionUid = !string.IsNullOrEmpty(results[0].Groups[1].Value) ? Action.Phrases[Regex.Escape(results[0].Groups[1].Value.ToLower().Trim())] : Guid.Empty,
          NormalizedDosageQuantity = !string.IsNullOrEmpty(results[0].Groups[2].Value) ? Dosage.Phrases[Regex.Escape(results[0].Groups[2].Value.ToLower().Trim())] : null,
          NormalizedDosageUnitUid = !string.IsNullOrEmpty(results[0].Groups[3].Value) ? MedicationUnit.Phrases[Regex.Escape(results[0].Groups[3].Value.ToLower().Trim())] : Guid.Empty,
          NormalizedRouteUid = !string.IsNullOrEmpty(results[0].Groups[4].Value) ? MedicationRoute.Phrases[Regex.Escape(results[0].Groups[4].Value.ToLower().Trim())] : Guid.Empty,
          NormalizedFrequencyUid = !string.IsNullOrEmpty(results[0].Groups[5].Value) ? MedicationFrequency.Phrases[Regex.Escape(results[0].Groups[5].Value.ToLower().Trim())] : Guid.Empty,
          NormalizedIsPrn = !string.IsNullOrEmpty(results[0].Groups[6].Value) ? true : false,
          NormalizedPRNReasonUid = !string.IsNullOrEmpty(results[0].Groups[7].Value) ? MedicationPRNReason.Phrases[Regex.Escape(results[0].Groups[7].Value.ToLower().Trim())] : Guid.Empty
        };
        return converted;
      }

      // Reached when nothing matched; callers get the same null for unparsed directions as for
      // empty input and cannot tell the two apart by the return value.
      return null;
    }

    /// <summary>
    /// Verbs that may open a direction. The group is optional, so "1 tablet po daily" still parses,
    /// with a null Action and Guid.Empty as NormalizedActionUid.
    /// </summary>
    private class Action
    {
      /// <summary>
      /// Keys are stored regex-escaped and in lowercase. Lowercase matters: the pattern ignores
      /// case, but the lookup lowercases the capture and the dictionary compares keys exactly. A
      /// key with capitals would therefore match in the pattern yet throw KeyNotFoundException at
      /// lookup. A duplicate key would make this initializer throw when the pattern is first built,
      /// so the service would fail on first use.
      /// </summary>
      public static Dictionary<string, Guid> Phrases = new Dictionary<string, Guid>
      {
        {Regex.Escape("administer"), SystemGuid.MedicationAction_Administer},
        {Regex.Escape("apply"), SystemGuid.MedicationAction_Apply},
        {Regex.Escape("chew"), SystemGuid.MedicationAction_Chew},
        {Regex.Escape("give"), SystemGuid.MedicationAction_Give},
        {Regex.Escape("infuse"), SystemGuid.MedicationAction_Infuse},
        {Regex.Escape("inhale"), SystemGuid.MedicationAction_Inhale},
        {Regex.Escape("inject"), SystemGuid.MedicationAction_Inject},
        {Regex.Escape("insert"), SystemGuid.MedicationAction_Insert},
        {Regex.Escape("instill"), SystemGuid.MedicationAction_Instill},
        {Regex.Escape("spray"), SystemGuid.MedicationAction_Spray},
        {Regex.Escape("suck"), SystemGuid.MedicationAction_Suck},
        {Regex.Escape("swallow"), SystemGuid.MedicationAction_Swallow},
        {Regex.Escape("take"), SystemGuid.MedicationAction_Take},
        {Regex.Escape("use"), SystemGuid.MedicationAction_Use}
      };

    }

    /// <summary>
    /// Maps spelled-out, bracketed and numeral forms of a quantity to one numeral string; "two
    /// (2)", "two(2)", "two", "(2)" and "2" all give "2". Fractions give "1/4", "1/2" or "3/4". A
    /// quantity absent from the table, such as 10, has no alternative that fits, so the whole
    /// direction returns null.
    /// </summary>
    private class Dosage
    {
      /// <summary>
      /// Values are strings rather than ids, so NormalizedDosageQuantity carries numeral text. For
      /// "one (1) tablet daily" the pattern cannot stop the dose at "one ", because no later group
      /// starts with "(1)". It therefore captures "one (1) ", and after trim and escape the lookup
      /// finds the "one (1)" key and returns "1".
      /// </summary>
      public static Dictionary<string, string> Phrases = new Dictionary<string, string>
            {
                //One-quarter
                {Regex.Escape("one-quarter"), "1/4"},
                {Regex.Escape("1/4"), "1/4"},
      
                //One-half
                {Regex.Escape("one-half"), "1/2"},
                {Regex.Escape("1/2"), "1/2"},
                
                //Three-quarters
                {Regex.Escape("three-quarters"), "3/4"},
                {Regex.Escape("three-quarter"), "3/4"},
                {Regex.Escape("3/4"), "3/4"},
                
                //One
                {Regex.Escape("one (1)"), "1"},
                {Regex.Escape("one(1)"), "1"},
                {Regex.Escape("one"), "1"},
                {Regex.Escape("(1)"), "1"},
                {Regex.Escape("1"), "1"},
                
                //Two
                {Regex.Escape("two (2)"), "2"},
                {Regex.Escape("two(2)"), "2"},
                {Regex.Escape("two"), "2"},
                {Regex.Escape("(2)"), "2"},
                {Regex.Escape("2"), "2"},
                
                //Three
                {Regex.Escape("three (3)"), "3"},
                {Regex.Escape("three(3)"), "3"},
                {Regex.Escape("three"), "3"},
                {Regex.Escape("(3)"), "3"},
                {Regex.Escape("3"), "3"},
                
                //Four
                {Regex.Escape("four (4)"), "4"},
                {Regex.Escape("four(4)"), "4"},
                {Regex.Escape("four"), "4"},
                {Regex.Escape("(4)"), "4"},
                {Regex.Escape("4"), "4"},
                
                //Five
                {Regex.Escape("five (5)"), "5"},
                {Regex.Escape("five(5)"), "5"},
                {Regex.Escape("five"), "5"},
                {Regex.Escape("(5)"), "5"},
                {Regex.Escape("5"), "5"},
                
                //Six
                {Regex.Escape("six (6)"), "6"},
                {Regex.Escape("six(6)"), "6"},
                {Regex.Escape("six"), "6"},
                {Regex.Escape("(6)"), "6"},
                {Regex.Escape("6"), "6"},
                
                //Seven
                {Regex.Escape("seven (7)"), "7"},
                {Regex.Escape("seven(7)"), "7"},
                {Regex.Escape("seven"), "7"},
                {Regex.Escape("(7)"), "7"},
                {Regex.Escape("7"), "7"},
                
                //Eight
                {Regex.Escape("eight (8)"), "8"},
                {Regex.Escape("eight(8)"), "8"},
                {Regex.Escape("eight"), "8"},
                {Regex.Escape("(8)"), "8"},
                {Regex.Escape("8"), "8"},
                
                //Nine
                {Regex.Escape("nine (9)"), "9"},
                {Regex.Escape("nine(9)"), "9"},
                {Regex.Escape("nine"), "9"},
                {Regex.Escape("(9)"), "9"},
                {Regex.Escape("9"), "9"},

                //Thirty
                {Regex.Escape("thirty (30)"), "30"},
                {Regex.Escape("thirty(30)"), "30"},
                {Regex.Escape("thirty"), "30"},
                {Regex.Escape("(30)"), "30"},
                {Regex.Escape("30"), "30"}

            };
    }

    /// <summary>
    /// Singular, plural and "(s)" forms map to one unit id; "tab", "tabs", "tablet" and "tablet(s)"
    /// all give MedicationUnit_Tablets. "spray" is also an action key, but the two sit in separate
    /// groups and dictionaries. So "spray 2 spray nasally daily" takes its action from Action and
    /// its unit from here.
    /// </summary>
    private class MedicationUnit
    {
      /// <summary>
      /// In "1 unit dose daily", taking "unit " alone would leave "dose daily", which no route or
      /// frequency fits. The regex therefore backtracks to "unit dose ", and the lookup returns
      /// MedicationUnit_UnitDose.
      /// </summary>
      public static Dictionary<string, Guid> Phrases = new Dictionary<string, Guid>
            {
                {Regex.Escape("application"), SystemGuid.MedicationUnit_Application},

                {Regex.Escape("capsule(s)"), SystemGuid.MedicationUnit_Capsules},
                {Regex.Escape("capsules"), SystemGuid.MedicationUnit_Capsules},
                {Regex.Escape("capsule"), SystemGuid.MedicationUnit_Capsules},

                {Regex.Escape("drop(s)"), SystemGuid.MedicationUnit_Drops},
                {Regex.Escape("drops"), SystemGuid.MedicationUnit_Drops},
                {Regex.Escape("drop"), SystemGuid.MedicationUnit_Drops},

                {Regex.Escape("gram(s)"), SystemGuid.MedicationUnit_Grams},
                {Regex.Escape("grams"), SystemGuid.MedicationUnit_Grams},
                {Regex.Escape("gram"), SystemGuid.MedicationUnit_Grams},

                {Regex.Escape("microgram(s)"), SystemGuid.MedicationUnit_Micrograms},
                {Regex.Escape("micrograms"), SystemGuid.MedicationUnit_Micrograms},
                {Regex.Escape("microgram"), SystemGuid.MedicationUnit_Micrograms},

                {Regex.Escape("milligram(s)"), SystemGuid.MedicationUnit_Milligrams},
                {Regex.Escape("milligrams"), SystemGuid.MedicationUnit_Milligrams},
                {Regex.Escape("milligram"), SystemGuid.MedicationUnit_Milligrams},

                {Regex.Escape("milliliter(s)"), SystemGuid.MedicationUnit_Milliliters},
                {Regex.Escape("milliliters"), SystemGuid.MedicationUnit_Milliliters},
                {Regex.Escape("milliliter"), SystemGuid.MedicationUnit_Milliliters},

                {Regex.Escape("ounce(s)"), SystemGuid.MedicationUnit_Oz},
                {Regex.Escape("ounces"), SystemGuid.MedicationUnit_Oz},
                {Regex.Escape("ounce"), SystemGuid.MedicationUnit_Oz},
                {Regex.Escape("oz"), SystemGuid.MedicationUnit_Oz},

                {Regex.Escape("puff(s)"), SystemGuid.MedicationUnit_Puffs},
                {Regex.Escape("puffs"), SystemGuid.MedicationUnit_Puffs},
                {Regex.Escape("puff"), SystemGuid.MedicationUnit_Puffs},

                {Regex.Escape("spray"), SystemGuid.MedicationUnit_Spray},
                {Regex.Escape("suppository"), SystemGuid.MedicationUnit_Suppository},

                {Regex.Escape("tablespoon(s)"), SystemGuid.MedicationUnit_Tablespoons},
                {Regex.Escape("tablespoons"), SystemGuid.MedicationUnit_Tablespoons},
                {Regex.Escape("tablespoon"), SystemGuid.MedicationUnit_Tablespoons},

                {Regex.Escape("tablet(s)"), SystemGuid.MedicationUnit_Tablets},
                {Regex.Escape("tablets"), SystemGuid.MedicationUnit_Tablets},
                {Regex.Escape("tablet"), SystemGuid.MedicationUnit_Tablets},
                {Regex.Escape("tab(s)"), SystemGuid.MedicationUnit_Tablets},
                {Regex.Escape("tabs"), SystemGuid.MedicationUnit_Tablets},
                {Regex.Escape("tab"), SystemGuid.MedicationUnit_Tablets},

                {Regex.Escape("teaspoon(s)"), SystemGuid.MedicationUnit_Teaspoons},
                {Regex.Escape("teaspoons"), SystemGuid.MedicationUnit_Teaspoons},
                {Regex.Escape("teaspoon"), SystemGuid.MedicationUnit_Teaspoons},

                {Regex.Escape("unit dose"), SystemGuid.MedicationUnit_UnitDose},

                {Regex.Escape("unit(s)"), SystemGuid.MedicationUnit_Unit},
                {Regex.Escape("units"), SystemGuid.MedicationUnit_Unit},
                {Regex.Escape("unit"), SystemGuid.MedicationUnit_Unit},
            };
    }

    /// <summary>
    /// Full names and short codes map to one route id; "intravenous" and "iv" both give
    /// MedicationRoute_Intravenous. Oral also accepts "by mouth", "by oral route", "orally" and
    /// "po".
    /// </summary>
    private class MedicationRoute
    {
      /// <summary>
      /// The route group is optional, so "take 1 tablet daily" parses with a null Route. Escaping
      /// turns the dot, brackets and semicolon in the misc key into literal characters, so only
      /// that exact text matches. The lookup escapes the capture the same way to find the key
      /// again.
      /// </summary>
      public static Dictionary<string, Guid> Phrases = new Dictionary<string, Guid>
            {
                //Buccal
                {Regex.Escape("buccal"), SystemGuid.MedicationRoute_Buccal},
                {Regex.Escape("bucc"), SystemGuid.MedicationRoute_Buccal},
                
                //Combination
                {Regex.Escape("combination"), SystemGuid.MedicationRoute_Combination},
                {Regex.Escape("comb"), SystemGuid.MedicationRoute_Combination},
                
                //Dental
                {Regex.Escape("dental"), SystemGuid.MedicationRoute_Dental},
                {Regex.Escape("dent"), SystemGuid.MedicationRoute_Dental},
                
                //Epidural
                {Regex.Escape("epidural"), SystemGuid.MedicationRoute_Epidural},
                {Regex.Escape("epid"), SystemGuid.MedicationRoute_Epidural},
                
                //Hemodialysis
                {Regex.Escape("hemodialysis"), SystemGuid.MedicationRoute_Hemodialysis},
                {Regex.Escape("hemo"), SystemGuid.MedicationRoute_Hemodialysis},
                
                //Intra-arterial
                {Regex.Escape("intra-arterial"), SystemGuid.MedicationRoute_IntraArterial},
                {Regex.Escape("iart"), SystemGuid.MedicationRoute_IntraArterial},
                
                //Intra-articular
                {Regex.Escape("intra-articular"), SystemGuid.MedicationRoute_IntraArticular},
                {Regex.Escape("iatc"), SystemGuid.MedicationRoute_IntraArticular},
                
                //Intracavernosal
                {Regex.Escape("intracavernosal"), SystemGuid.MedicationRoute_Intracavernosal},
                {Regex.Escape("icav"), SystemGuid.MedicationRoute_Intracavernosal},
                
                //Intradermal
                {Regex.Escape("intradermal"), SystemGuid.MedicationRoute_Intradermal},
                {Regex.Escape("idrm"), SystemGuid.MedicationRoute_Intradermal},
                
                //Intramuscular
                {Regex.Escape("intramuscular"), SystemGuid.MedicationRoute_Intramuscular},
                {Regex.Escape("im"), SystemGuid.MedicationRoute_Intramuscular},
                
                //Implant
                {Regex.Escape("implant"), SystemGuid.MedicationRoute_Implant},
                {Regex.Escape("impl"), SystemGuid.MedicationRoute_Implant},
                
                //Inhalation
                {Regex.Escape("inhalation"), SystemGuid.MedicationRoute_Inhalation},
                {Regex.Escape("inh"), SystemGuid.MedicationRoute_Inhalation},
                
                //Injection
                {Regex.Escape("injection"), SystemGuid.MedicationRoute_Injection},
                {Regex.Escape("inj"), SystemGuid.MedicationRoute_Injection},
                
                //Intrapleural
                {Regex.Escape("intrapleural"), SystemGuid.MedicationRoute_Intrapleural},
                {Regex.Escape("inpl"), SystemGuid.MedicationRoute_Intrapleural},
                
                //Intratracheal
                {Regex.Escape("intratracheal"), SystemGuid.MedicationRoute_Intratracheal},
                {Regex.Escape("intr"), SystemGuid.MedicationRoute_Intratracheal},
                
                //In vitro
                {Regex.Escape("in vitro"), SystemGuid.MedicationRoute_InVitro},
                {Regex.Escape("invt"), SystemGuid.MedicationRoute_InVitro},
                
                //Intraocular
                {Regex.Escape("intraocular"), SystemGuid.MedicationRoute_Intraocular},
                {Regex.Escape("io"), SystemGuid.MedicationRoute_Intraocular},
                
                //Intraperitoneal
                {Regex.Escape("intraperitoneal"), SystemGuid.MedicationRoute_Intraperitoneal},
                {Regex.Escape("ip"), SystemGuid.MedicationRoute_Intraperitoneal},
                
                //Irrigation
                {Regex.Escape("irrigation"), SystemGuid.MedicationRoute_Irrigation},
                {Regex.Escape("irrg"), SystemGuid.MedicationRoute_Irrigation},
                
                //Intrathecal
                {Regex.Escape("intrathecal"), SystemGuid.MedicationRoute_Intrathecal},
                {Regex.Escape("it"), SystemGuid.MedicationRoute_Intrathecal},
                
                //Intrauterine
                {Regex.Escape("intrauterine"), SystemGuid.MedicationRoute_Intrauterine},
                {Regex.Escape("iu"), SystemGuid.MedicationRoute_Intrauterine},
                
                //Intravenous
                {Regex.Escape("intravenous"), SystemGuid.MedicationRoute_Intravenous},
                {Regex.Escape("iv"), SystemGuid.MedicationRoute_Intravenous},
                
                //Intravesical
                {Regex.Escape("intravesical"), SystemGuid.MedicationRoute_Intravesical},
                {Regex.Escape("ives"), SystemGuid.MedicationRoute_Intravesical},
                
                //Miscellaneous
                {Regex.Escape("miscellaneous"), SystemGuid.MedicationRoute_Misc},
                {Regex.Escape("misc.(non-drug; combo route)"), SystemGuid.MedicationRoute_Misc},
                {Regex.Escape("misc"), SystemGuid.MedicationRoute_Misc},
                
                //Mucous membrane
                {Regex.Escape("mucous membrane"), SystemGuid.MedicationRoute_MucousMembrane},
                {Regex.Escape("mm"), SystemGuid.MedicationRoute_MucousMembrane},
                
                //Nasal
                {Regex.Escape("nasally"), SystemGuid.MedicationRoute_Nasal},
                {Regex.Escape("nasal"), SystemGuid.MedicationRoute_Nasal},

                //Ophthalmic
                {Regex.Escape("ophthalmic"), SystemGuid.MedicationRoute_Ophthalmic},
                {Regex.Escape("oph"), SystemGuid.MedicationRoute_Ophthalmic},
                
                //Otic
                {Regex.Escape("otic"), SystemGuid.MedicationRoute_Otic},

                //Percutaneous
                {Regex.Escape("percutaneous"), SystemGuid.MedicationRoute_Percutaneous},
                {Regex.Escape("pcut"), SystemGuid.MedicationRoute_Percutaneous},
                
                //Periodontal
                {Regex.Escape("periodontal"), SystemGuid.MedicationRoute_Periodontal},
                {Regex.Escape("pdnt"), SystemGuid.MedicationRoute_Periodontal},
                
                //Perfusion
                {Regex.Escape("perfusion"), SystemGuid.MedicationRoute_Perfusion},
                {Regex.Escape("perf"), SystemGuid.MedicationRoute_Perfusion},
                
                //Oral
                {Regex.Escape("by mouth"), SystemGuid.MedicationRoute_Oral},
                {Regex.Escape("by oral route"), SystemGuid.MedicationRoute_Oral},
                {Regex.Escape("by oral"), SystemGuid.MedicationRoute_Oral},
                {Regex.Escape("orally"), SystemGuid.MedicationRoute_Oral},
                {Regex.Escape("oral"), SystemGuid.MedicationRoute_Oral},
                {Regex.Escape("po"), SystemGuid.MedicationRoute_Oral},
                
                //Rectal
                {Regex.Escape("rectal"), SystemGuid.MedicationRoute_Rectal},
                {Regex.Escape("rtl"), SystemGuid.MedicationRoute_Rectal},
                
                //Subdermal
                {Regex.Escape("subdermal"), SystemGuid.MedicationRoute_Subdermal},
                {Regex.Escape("sdrm"), SystemGuid.MedicationRoute_Subdermal},
                
                //Sublingual
                {Regex.Escape("sublingual"), SystemGuid.MedicationRoute_Sublingual},
                {Regex.Escape("sl"), SystemGuid.MedicationRoute_Sublingual},

                //Subcutaneous
                {Regex.Escape("subcutaneous"), SystemGuid.MedicationRoute_Subcutaneous},
                {Regex.Escape("sq"), SystemGuid.MedicationRoute_Subcutaneous},
                
                //Transdermal
                {Regex.Escape("transdermal"), SystemGuid.MedicationRoute_Transdermal},
                {Regex.Escape("td"), SystemGuid.MedicationRoute_Transdermal},
                
                //Translingual
                {Regex.Escape("translingual"), SystemGuid.MedicationRoute_Translingual},
                {Regex.Escape("tl"), SystemGuid.MedicationRoute_Translingual},
                
                //Topical
                {Regex.Escape("topical"), SystemGuid.MedicationRoute_Topical},
                {Regex.Escape("top"), SystemGuid.MedicationRoute_Topical},
                
                //Urethral
                {Regex.Escape("urethral"), SystemGuid.MedicationRoute_Urethral},
                {Regex.Escape("urth"), SystemGuid.MedicationRoute_Urethral},
                
                //Vaginal
                {Regex.Escape("vaginal"), SystemGuid.MedicationRoute_Vaginal},
                {Regex.Escape("vag"), SystemGuid.MedicationRoute_Vaginal}
            };
    }

    /// <summary>
    /// Abbreviations and spelled-out phrases map to one frequency id each; "bid", "twice daily" and
    /// "2 times a day" all give MedicationFrequency_bid. Frequency is required, so a direction
    /// without a recognised frequency returns null.
    /// </summary>
    private class MedicationFrequency
    {
      /// <summary>
      /// Alternatives here carry no trailing space; what follows is either a space-led optional
      /// group, the period or the end. When one phrase is a prefix of another, backtracking
      /// decides. In "take 1 tablet po ac &amp; hs", "ac" leaves " &amp; hs" that nothing accepts,
      /// so the pattern moves on to "ac &amp; hs" and the lookup returns MedicationFrequency_achs.
      /// </summary>
      public static Dictionary<string, Guid> Phrases = new Dictionary<string, Guid>
            {
                {Regex.Escape("ac"), SystemGuid.MedicationFrequency_ac},
                {Regex.Escape("before meals"), SystemGuid.MedicationFrequency_ac},

                {Regex.Escape("ac & hs"), SystemGuid.MedicationFrequency_achs},
                {Regex.Escape("before meals & at bed time"), SystemGuid.MedicationFrequency_achs},

                {Regex.Escape("bid"), SystemGuid.MedicationFrequency_bid},
                {Regex.Escape("two times a day"), SystemGuid.MedicationFrequency_bid},
                {Regex.Escape("two times daily"), SystemGuid.MedicationFrequency_bid},
                {Regex.Escape("2 times per day"), SystemGuid.MedicationFrequency_bid},
                {Regex.Escape("2 times a day"), SystemGuid.MedicationFrequency_bid},
                {Regex.Escape("2 times daily"), SystemGuid.MedicationFrequency_bid},
                {Regex.Escape("twice a day"), SystemGuid.MedicationFrequency_bid},
                {Regex.Escape("twice daily"), SystemGuid.MedicationFrequency_bid},
                {Regex.Escape("twice per day"), SystemGuid.MedicationFrequency_bid},
                {Regex.Escape("twice each day"), SystemGuid.MedicationFrequency_bid},

                {Regex.Escape("biw"), SystemGuid.MedicationFrequency_biw},
                {Regex.Escape("biweekly"), SystemGuid.MedicationFrequency_biw},
                {Regex.Escape("twice weekly"), SystemGuid.MedicationFrequency_biw},
                {Regex.Escape("twice a week"), SystemGuid.MedicationFrequency_biw},
                {Regex.Escape("2 times a week"), SystemGuid.MedicationFrequency_biw},
                {Regex.Escape("2 times weekly"), SystemGuid.MedicationFrequency_biw},

                {Regex.Escape("hs"), SystemGuid.MedicationFrequency_hs},
                {Regex.Escape("once daily at bed time"), SystemGuid.MedicationFrequency_hs},
                {Regex.Escape("once at bed time"), SystemGuid.MedicationFrequency_hs},
                {Regex.Escape("daily at bed time"), SystemGuid.MedicationFrequency_hs},
                {Regex.Escape("every day at bed time"), SystemGuid.MedicationFrequency_hs},
                {Regex.Escape("everyday at bedtime"), SystemGuid.MedicationFrequency_hs},
                {Regex.Escape("at bed time"), SystemGuid.MedicationFrequency_hs},
                {Regex.Escape("once daily at bedtime"), SystemGuid.MedicationFrequency_hs},
                {Regex.Escape("once at bedtime"), SystemGuid.MedicationFrequency_hs},
                {Regex.Escape("daily at bedtime"), SystemGuid.MedicationFrequency_hs},
                {Regex.Escape("every day at bedtime"), SystemGuid.MedicationFrequency_hs},
                {Regex.Escape("at bedtime"), SystemGuid.MedicationFrequency_hs},
                {Regex.Escape("pc"), SystemGuid.MedicationFrequency_pc},
                {Regex.Escape("after meals"), SystemGuid.MedicationFrequency_pc},
                {Regex.Escape("q12h"), SystemGuid.MedicationFrequency_q12h},
                {Regex.Escape("every 12 hours"), SystemGuid.MedicationFrequency_q12h},
                {Regex.Escape("q2h"), SystemGuid.MedicationFrequency_q2h},
                {Regex.Escape("every 2 hours"), SystemGuid.MedicationFrequency_q2h},
                {Regex.Escape("every two hours"), SystemGuid.MedicationFrequency_q2h},
                {Regex.Escape("q3-4h"), SystemGuid.MedicationFrequency_q34h},
                {Regex.Escape("every 3-4 hours"), SystemGuid.MedicationFrequency_q34h},
                {Regex.Escape("every 3 to 4 hours"), SystemGuid.MedicationFrequency_q34h},
                {Regex.Escape("q4-6h"), SystemGuid.MedicationFrequency_q46h},
                {Regex.Escape("every 4-6 hours"), SystemGuid.MedicationFrequency_q46h},
                {Regex.Escape("every 4 to 6 hours"), SystemGuid.MedicationFrequency_q46h},
                {Regex.Escape("q4h"), SystemGuid.MedicationFrequency_q4h},
                {Regex.Escape("every four hours"), SystemGuid.MedicationFrequency_q4h},
                {Regex.Escape("every 4 hours"), SystemGuid.MedicationFrequency_q4h},
                {Regex.Escape("q6-8h"), SystemGuid.MedicationFrequency_q68h},
                {Regex.Escape("every 6-8 hours"), SystemGuid.MedicationFrequency_q68h},
                {Regex.Escape("every 6 to 8 hours"), SystemGuid.MedicationFrequency_q68h},
                {Regex.Escape("q72h"), SystemGuid.MedicationFrequency_q72h},
                {Regex.Escape("every 72 hours"), SystemGuid.MedicationFrequency_q72h},
                
                {Regex.Escape("qam"), SystemGuid.MedicationFrequency_qam},
                {Regex.Escape("every day in the morning"), SystemGuid.MedicationFrequency_qam},
                {Regex.Escape("once daily in the morning"), SystemGuid.MedicationFrequency_qam},
                {Regex.Escape("every morning"), SystemGuid.MedicationFrequency_qam},
                {Regex.Escape("in the morning"), SystemGuid.MedicationFrequency_qam},

                {Regex.Escape("qd"), SystemGuid.MedicationFrequency_qd},
                {Regex.Escape("every day"), SystemGuid.MedicationFrequency_qd},
                {Regex.Escape("each day"), SystemGuid.MedicationFrequency_qd},
                {Regex.Escape("once each day"), SystemGuid.MedicationFrequency_qd},
                {Regex.Escape("once a day"), SystemGuid.MedicationFrequency_qd},
                {Regex.Escape("once every day"), SystemGuid.MedicationFrequency_qd},
                {Regex.Escape("once daily"), SystemGuid.MedicationFrequency_qd},
                {Regex.Escape("one time a day"), SystemGuid.MedicationFrequency_qd},
                {Regex.Escape("one time daily"), SystemGuid.MedicationFrequency_qd},
                {Regex.Escape("once per day"), SystemGuid.MedicationFrequency_qd},
                {Regex.Escape("1 times a day"), SystemGuid.MedicationFrequency_qd},
                {Regex.Escape("1 times per day"), SystemGuid.MedicationFrequency_qd},
                {Regex.Escape("1 times daily"), SystemGuid.MedicationFrequency_qd},
                {Regex.Escape("1 time a day"), SystemGuid.MedicationFrequency_qd},
                {Regex.Escape("1 time daily"), SystemGuid.MedicationFrequency_qd},
                {Regex.Escape("a day"), SystemGuid.MedicationFrequency_qd},
                {Regex.Escape("daily"), SystemGuid.MedicationFrequency_qd},
                
                {Regex.Escape("qh"), SystemGuid.MedicationFrequency_qh},
                {Regex.Escape("every hour"), SystemGuid.MedicationFrequency_qh},
                
                {Regex.Escape("qhs"), SystemGuid.MedicationFrequency_qhs},
                {Regex.Escape("every night at bedtime"), SystemGuid.MedicationFrequency_qhs},
                {Regex.Escape("nightly at bedtime"), SystemGuid.MedicationFrequency_qhs},

                {Regex.Escape("qid"), SystemGuid.MedicationFrequency_qid},
                {Regex.Escape("four times a day"), SystemGuid.MedicationFrequency_qid},
                {Regex.Escape("four times daily"), SystemGuid.MedicationFrequency_qid},
                {Regex.Escape("4 times a day"), SystemGuid.MedicationFrequency_qid},
                {Regex.Escape("4 times daily"), SystemGuid.MedicationFrequency_qid},
                
                {Regex.Escape("qod"), SystemGuid.MedicationFrequency_qod},
                {Regex.Escape("every other day"), SystemGuid.MedicationFrequency_qod},
                
                {Regex.Escape("qpm"), SystemGuid.MedicationFrequency_qpm},
                {Regex.Escape("each evening"), SystemGuid.MedicationFrequency_qpm},
                {Regex.Escape("every evening"), SystemGuid.MedicationFrequency_qpm},
                {Regex.Escape("every day in the evening"), SystemGuid.MedicationFrequency_qpm},
                {Regex.Escape("once daily in the evening"), SystemGuid.MedicationFrequency_qpm},
                {Regex.Escape("in the evening"), SystemGuid.MedicationFrequency_qpm},
                
                {Regex.Escape("qs"), SystemGuid.MedicationFrequency_qs},
                {Regex.Escape("quantity sufficient"), SystemGuid.MedicationFrequency_qs},

                {Regex.Escape("qw"), SystemGuid.MedicationFrequency_qw},
                {Regex.Escape("once a week"), SystemGuid.MedicationFrequency_qw},
                {Regex.Escape("once weekly"), SystemGuid.MedicationFrequency_qw},
                {Regex.Escape("1 a week"), SystemGuid.MedicationFrequency_qw},
                {Regex.Escape("1 weekly"), SystemGuid.MedicationFrequency_qw},
                {Regex.Escape("every week"), SystemGuid.MedicationFrequency_qw},
                {Regex.Escape("weekly"), SystemGuid.MedicationFrequency_qw},
                {Regex.Escape("1 x /week"), SystemGuid.MedicationFrequency_qw},

                {Regex.Escape("tid"), SystemGuid.MedicationFrequency_tid},
                {Regex.Escape("three times a day"), SystemGuid.MedicationFrequency_tid},
                {Regex.Escape("three times per day"), SystemGuid.MedicationFrequency_tid},
                {Regex.Escape("three times daily"), SystemGuid.MedicationFrequency_tid},
                {Regex.Escape("3 times a day"), SystemGuid.MedicationFrequency_tid},
                {Regex.Escape("3 times per day"), SystemGuid.MedicationFrequency_tid},
                {Regex.Escape("3 times daily"), SystemGuid.MedicationFrequency_tid},

                {Regex.Escape("tiw"), SystemGuid.MedicationFrequency_tiw},
                {Regex.Escape("3 times a week"), SystemGuid.MedicationFrequency_tiw},
                {Regex.Escape("3 times weekly"), SystemGuid.MedicationFrequency_tiw},
                
                {Regex.Escape("ud"), SystemGuid.MedicationFrequency_ud},
                {Regex.Escape("as directed"), SystemGuid.MedicationFrequency_ud}
            };
    }

    /// <summary>
    /// Marks a direction as as-needed. Only presence matters: NormalizedIsPrn is set from whether
    /// the group captured anything, and the wording itself is never looked up.
    /// </summary>
    private class Prn
    {
      /// <summary>
      /// A list rather than a dictionary because nothing is looked up. The pattern puts a space
      /// before each entry, so "as needed" must follow the frequency after exactly one space.
      /// </summary>
      public static List<string> Phrases = new List<string>
            {
                Regex.Escape("as needed"),
                Regex.Escape("if needed")
            };
    }

    /// <summary>
    /// Reasons may be written "for pain" or "(pain)", and both forms map to the same id. The group
    /// does not depend on the marker group, so "take 1 tablet daily for pain" also fills the
    /// reason.
    /// </summary>
    private class MedicationPRNReason
    {
      /// <summary>
      /// Many entries map to Guid.Empty, the same value the DTO gets when no reason is present.
      /// NormalizedPRNReasonUid alone therefore cannot tell a recognised reason without an id from
      /// a missing reason, but PRNReason still keeps the text, such as "for sleep". For "for
      /// nausea/vomiting", stopping at "for nausea" leaves "/vomiting" unmatched, so the longer key
      /// wins.
      /// </summary>
      public static Dictionary<string, Guid> Phrases = new Dictionary<string, Guid>
            {
                {Regex.Escape("for back pain"), SystemGuid.MedicationPRNReason_ForBackPain },
                {Regex.Escape("for headache"), SystemGuid.MedicationPRNReason_ForHeadache },
                {Regex.Escape("for heartburn"), SystemGuid.MedicationPRNReason_ForHeartburn },
                {Regex.Escape("for pain"), SystemGuid.MedicationPRNReason_ForPain },
                {Regex.Escape("for anxiety"), SystemGuid.MedicationPRNReason_ForAnxiety },
                {Regex.Escape("for sleep"), Guid.Empty },
                {Regex.Escape("for blood pressure"), SystemGuid.MedicationPRNReason_ForBloodPressure },
                {Regex.Escape("for cholesterol"), Guid.Empty },
                {Regex.Escape("for depression"), Guid.Empty },
                {Regex.Escape("for nausea"), SystemGuid.MedicationPRNReason_ForNausea },
                {Regex.Escape("for muscle spasms"), Guid.Empty },
                {Regex.Escape("for thyroid replacement"), Guid.Empty },
                {Regex.Escape("for thyroid"), Guid.Empty },
                {Regex.Escape("for diabetes"), Guid.Empty },
                {Regex.Escape("for swelling"), SystemGuid.MedicationPRNReason_ForSwelling },
                {Regex.Escape("for htn"), Guid.Empty },
                {Regex.Escape("for hyperlipidemia"), Guid.Empty },
                {Regex.Escape("for gerd"), Guid.Empty },
                {Regex.Escape("for psychosis"), Guid.Empty },
                {Regex.Escape("for dementia"), Guid.Empty },
                {Regex.Escape("for constipation"), SystemGuid.MedicationPRNReason_ForConstipation },
                {Regex.Escape("for nausea/vomiting"), SystemGuid.MedicationPRNReason_ForNauseaVomiting },
                {Regex.Escape("for coughing/wheezing"), Guid.Empty },
                {Regex.Escape("for diarrhea"), SystemGuid.MedicationPRNReason_ForDiarrhea },
                {Regex.Escape("for fever"), SystemGuid.MedicationPRNReason_ForFever },

                {Regex.Escape("(back pain)"), SystemGuid.MedicationPRNReason_ForBackPain },
                {Regex.Escape("(headache)"), SystemGuid.MedicationPRNReason_ForHeadache },
                {Regex.Escape("(heartburn)"), SystemGuid.MedicationPRNReason_ForHeartburn },
                {Regex.Escape("(pain)"), SystemGuid.MedicationPRNReason_ForPain },
                {Regex.Escape("(anxiety)"), SystemGuid.MedicationPRNReason_ForAnxiety },
                {Regex.Escape("(sleep)"), Guid.Empty },
                {Regex.Escape("(blood pressure)"), SystemGuid.MedicationPRNReason_ForBloodPressure },
                {Regex.Escape("(cholesterol)"), Guid.Empty },
                {Regex.Escape("(depression)"), Guid.Empty },
                {Regex.Escape("(nausea)"), SystemGuid.MedicationPRNReason_ForNausea },
                {Regex.Escape("(muscle spasms)"), Guid.Empty },
                {Regex.Escape("(thyroid replacement)"), Guid.Empty },
                {Regex.Escape("(thyroid)"), Guid.Empty },
                {Regex.Escape("(diabetes)"), Guid.Empty },
                {Regex.Escape("(swelling)"), SystemGuid.MedicationPRNReason_ForSwelling },
                {Regex.Escape("(htn)"), Guid.Empty },
                {Regex.Escape("(hyperlipidemia)"), Guid.Empty },
                {Regex.Escape("(gerd)"), Guid.Empty },
                {Regex.Escape("(psychosis)"), Guid.Empty },
                {Regex.Escape("(dementia)"), Guid.Empty },
                {Regex.Escape("(constipation)"), SystemGuid.MedicationPRNReason_ForConstipation },
                {Regex.Escape("(nausea/vomiting)"), SystemGuid.MedicationPRNReason_ForNauseaVomiting },
                {Regex.Escape("(coughing/wheezing)"), Guid.Empty },
                {Regex.Escape("(diarrhea)"), SystemGuid.MedicationPRNReason_ForDiarrhea },
                {Regex.Escape("(fever)"), SystemGuid.MedicationPRNReason_ForFever },
            };
    }

    /// <summary>
    /// An optional trailing period. It follows the last part with no space, so "daily." matches but
    /// "daily ." does not.
    /// </summary>
    private class EndText
    {
      /// <summary>
      /// Escaped like the other tables; without escaping, the dot would match any character, such
      /// as a final letter. The DTO keeps EndText trimmed, but it has no normalized value.
      /// </summary>
      public static List<string> Phrases = new List<string>
            {
                Regex.Escape(".")
            };
    }

  }
}
