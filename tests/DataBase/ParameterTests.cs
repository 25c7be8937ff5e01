/*
 * Checks that a Parameter built with a null value reports Size 0 in all three constructor forms:
 * default type and direction, an explicit Char type, and Out direction.
 */
using Xunit;
using ZenteDor.General.Core.DataBase;

namespace Tests.DataBase
{
    public class ParameterTests
    {
        [Fact]
        public void NullValuesGiveParametersOfSizeZero()
        {
            // Output parameters usually start out null.
            Assert.Equal(0, new Parameter("p", null).Size);
            Assert.Equal(0, new Parameter("p", null, Parameter.Types.Char).Size);
            Assert.Equal(0, new Parameter("p", null, Parameter.Directions.Out).Size);
        }
    }
}
