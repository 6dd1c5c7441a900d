using PumpControl.Extensions;
using Xunit;

namespace PumpControl.Tests.Modbus
{
    public class RegisterDecoderTests
    {
        private static Memory<ushort> Block(params ushort[] registers) => registers;

        [Fact]
        public void Floats_ProHighWordFirst_LiteLowWordFirst_NaNReadsZero()
        {
            uint bits = BitConverter.SingleToUInt32Bits(1500.5f);
            var block = Block(0, (ushort)(bits >> 16), (ushort)bits, (ushort)bits, (ushort)(bits >> 16), 0x7FC0, 0);

            Assert.Equal(1500.5f, Helper.GetFloat(block, 101, 100, true));
            Assert.Equal(1500.5f, Helper.GetFloat(block, 103, 100, false));
            Assert.Equal(0f, Helper.GetFloat(block, 105, 100, true));
            Assert.Equal(-2, Helper.GetInt2Reg(Block(0xFFFF, 0xFFFE), 0, 0, true));
        }

        [Fact]
        public void Bytes_PositionOneIsTheLowByte()
        {
            var block = Block(0x0302);

            Assert.Equal(3, Helper.GetByte(block, 700, 0, 700));
            Assert.Equal(2, Helper.GetByte(block, 700, 1, 700));
        }

        [Fact]
        public void Texts_ProLengthPrefixed_LiteTwoCharactersARegister()
        {
            var pro = Block(0, 3, 'A', 'B', 'C', 'D');
            Assert.Equal("ABC", Helper.GetText(pro, 800, 800));
            Assert.Equal("", Helper.GetText(Block(0, 0, 'A'), 800, 800));
            Assert.Equal("", Helper.GetText(Block(0, 9, 'A'), 800, 800));

            var lite = Block(('L' << 8) | 'I', ('T' << 8) | 'E', ('-' << 8) | '3', 0, 'X');
            Assert.Equal("LITE-3", lite.GetTextImpactLite(500, 500, 30));
            Assert.Equal("LIT", lite.GetTextImpactLite(500, 500, 3));
        }
    }
}
