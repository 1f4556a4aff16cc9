/*
 * Unit tests for metadata types that need no server. They cover transponder identifiers turned
 * into integers, order movement deltas and change checks, and the rules of orders and plates. Each
 * case builds its object directly and checks one result.
 */
using Garverio.LaserSol.Metadata;
using Xunit;

namespace Garverio.LaserSol.Tests
{
    public class TransponderIdTests
    {
        [Fact]
        public void IntValueReadsTheBytesBigEndian()
        {
            // Reads the bytes big-endian: 0x01 * 256 + 0x02 = 258. An identifier with no bytes
            // gives 0.
            Assert.Equal(258, new TransponderId { Bytes = new byte[] { 0x01, 0x02 } }.GetIntValue());
            Assert.Equal(0, new TransponderId().GetIntValue());
        }

        [Fact]
        public void HalfByteEncodingReversesEachNibbleThenTakesTheCrc()
        {
            // 0x12 becomes 0x84; CRC-32 of { 0x84 }.
            Assert.Equal(953657524, new TransponderId { Bytes = new byte[] { 0x12 } }.GetHalfByteEncoding());
            // An identifier with no bytes gives 0.
            Assert.Equal(0, new TransponderId().GetHalfByteEncoding());
        }

        [Fact]
        public void CompatibilityModeReplacesTheCodesTheServerCannotEncode()
        {
            // 0x10 becomes 0x80, one of the unsupported codes, written as 0x3F in compatibility mode.
            var id = new TransponderId { Bytes = new byte[] { 0x10 } };
            Assert.Equal(1069182125, id.GetHalfByteEncoding(false));
            // The same byte gives a different result with and without compatibility mode.
            Assert.Equal(1684325040, id.GetHalfByteEncoding(true));
        }
    }

    public class OrderMovementInfoTests
    {
        /// <summary>
        /// The stored description is always "Pasta", so comDesc alone decides whether the text
        /// differs. The other arguments set the stored and edited quantity and sequence, the
        /// variation flag, the price and the stored plate.
        /// </summary>
        private static OrderMovementInfo Movement(double movQuant, double comQuant, int movSeq, int comSeq, bool isVariation,
            string comDesc = "Pasta", decimal price = 0.001M, int movPlate = 12)
        {
            return new OrderMovementInfo(movPlate, movQuant, comQuant, movSeq, comSeq, "Pasta", comDesc, price, "", isVariation);
        }

        [Fact]
        public void QuantityDeltaIsEditedLessStoredExceptForVariations()
        {
            // Edited 5 less stored 2 gives 3, and edited 1 less stored 2 gives -1. A variation
            // gives 0 whatever the quantities.
            Assert.Equal(3, Movement(2, 5, 1, 1, false).GetComQuantDelta());
            Assert.Equal(-1, Movement(2, 1, 1, 1, false).GetComQuantDelta());
            Assert.Equal(0, Movement(2, 5, 1, 1, true).GetComQuantDelta());
        }

        [Fact]
        public void SequenceDeltaOnlyMovesForward()
        {
            // Stored sequence 1 to edited 3 gives 2. Going back from 3 to 2 gives 0, and so does
            // any variation.
            Assert.Equal(2, Movement(1, 1, 1, 3, false).GetComSeqDelta());
            Assert.Equal(0, Movement(1, 1, 3, 2, false).GetComSeqDelta());
            Assert.Equal(0, Movement(1, 1, 1, 3, true).GetComSeqDelta());
        }

        [Fact]
        public void ChangedWhenAmountSequencePriceOrTextDiffer()
        {
            Assert.False(Movement(2, 2, 1, 1, false).IsComChanged());
            Assert.True(Movement(2, 3, 1, 1, false).IsComChanged());
            Assert.True(Movement(2, 2, 1, 2, false).IsComChanged());
            Assert.True(Movement(2, 2, 1, 1, false, price: 4.5M).IsComChanged());
            Assert.True(Movement(2, 2, 1, 1, false, comDesc: "Pasta corta").IsComChanged());
            // A stored plate code of 0 makes the movement read as unchanged even though the
            // quantity differs.
            Assert.False(Movement(2, 3, 1, 1, false, movPlate: 0).IsComChanged());
        }
    }

    public class OrderAndPlateTests
    {
        private static Plate NewPlate(string shortDescription = "Spag", PlateMixMode mode = PlateMixMode.Unset, int comps = 0, string unit = "")
        {
            return new Plate(1, 0, 201, 2, "Spaghetti", shortDescription, false, 2, false, mode, comps, unit, false, 0, 0);
        }

        [Fact]
        public void OrderIsChangedUntilItsStoredValuesMatch()
        {
            var order = new Order(NewPlate(), "Spaghetti", 2, "", 0, 1, 0, 0, "", 0, 0, AppDefinitions.DEF_PRICE, "", false);
            // A new order counts as changed, and not from the database, until its stored amount,
            // description and sequence match the edited ones. A later price change marks it
            // changed again, and a nonzero IdMovTav marks it as read from the database.
            Assert.True(order.IsChanged);
            Assert.False(order.IsFromDB);
            order.AmountDB = 2;
            order.DescriptionDB = "Spaghetti";
            order.SequenceDB = 1;
            Assert.False(order.IsChanged);
            order.Price = 9;
            Assert.True(order.IsChanged);
            order.IdMovTav = 7;
            Assert.True(order.IsFromDB);
        }

        [Fact]
        public void PlateRules()
        {
            // A blank short description falls back to the full description. A mix main plate needs
            // Proportional mode with two components, not one, and a unit such as kg marks the
            // plate as sold by weight.
            Assert.Equal("Spaghetti", NewPlate("  ").ShortDescription);
            Assert.Equal("Spag", NewPlate().ShortDescription);
            Assert.True(NewPlate(mode: PlateMixMode.Proportional, comps: 2).IsMainPlateMix());
            Assert.False(NewPlate(mode: PlateMixMode.Proportional, comps: 1).IsMainPlateMix());
            Assert.False(NewPlate(comps: 2).IsMainPlateMix());
            Assert.True(NewPlate(unit: "kg").IsWeigthSold());
            Assert.False(NewPlate().IsWeigthSold());
        }
    }
}
