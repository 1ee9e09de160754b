/*
 * Checks the direction parser of a fresh composition root: a plain oral tablet direction and an
 * inhaler direction with an as-needed reason are split into action, quantity and normalized list
 * ids, while blank or unmatched text gives null.
 */
using cyviRix.FrameworkBO.Services.NCPDP;
using cyviRix.Prm.BusinessObject;
using Xunit;

namespace FrameworkBO.Tests
{
    public class RxParseDirectionTests
    {
        /// <summary>
        /// Resolves the parser from a new composition root on each call, so every test works
        /// against its own fresh database made by TestRoot.Create.
        /// </summary>
        private static IRxParseDirectionService Service()
        {
            return TestRoot.Create().GetInstance<IRxParseDirectionService>();
        }

        [Fact]
        public void ParsesTabletByMouthTwiceDaily()
        {
            RxParseDirectionDto dto = Service().InstructionPrnRouteFromParser("Take 1 tablet by mouth twice daily");

            Assert.Equal("Take", dto.Action);
            Assert.Equal("1", dto.DosageQuantity);
            Assert.Equal(SystemGuid.MedicationAction_Take, dto.NormalizedActionUid);
            Assert.Equal(SystemGuid.MedicationUnit_Tablets, dto.NormalizedDosageUnitUid);
            Assert.Equal(SystemGuid.MedicationRoute_Oral, dto.NormalizedRouteUid);
            Assert.Equal(SystemGuid.MedicationFrequency_bid, dto.NormalizedFrequencyUid);
            Assert.False(dto.NormalizedIsPrn);
        }

        [Fact]
        public void ParsesInhalerAsNeededWithReason()
        {
            // The runs of extra spaces are part of the input on purpose: the parser is expected to
            // match despite them.
            RxParseDirectionDto dto = Service().InstructionPrnRouteFromParser("inhale  2 puffs   every 4 hours as needed for coughing/wheezing");

            Assert.Equal(SystemGuid.MedicationAction_Inhale, dto.NormalizedActionUid);
            Assert.Equal(SystemGuid.MedicationUnit_Puffs, dto.NormalizedDosageUnitUid);
            Assert.Equal(SystemGuid.MedicationFrequency_q4h, dto.NormalizedFrequencyUid);
            Assert.True(dto.NormalizedIsPrn);
            // The as-needed reason is kept as its free text, while no normalized reason id is set
            // and it stays Guid.Empty.
            Assert.Equal("for coughing/wheezing", dto.PRNReason);
            Assert.Equal(System.Guid.Empty, dto.NormalizedPRNReasonUid);
        }

        [Theory]
        [InlineData("   ")]
        [InlineData("take two tablets then one tablet daily for a week")]
        public void AnswersNullForEmptyOrUnmatchedText(string directions)
        {
            // Whitespace-only text and a tapering direction ("two tablets then one") are both
            // expected to give null rather than a partly filled result.
            Assert.Null(Service().InstructionPrnRouteFromParser(directions));
        }
    }
}
