using CyriBex.UI;
using Xunit;

namespace CyriBex.Tests
{
    public class UiTests
    {
        [Fact]
        public void ButtonsFitTheirLabelButAreNeverNarrowerThanTall()
        {
            Assert.True(ButtonMath.Height(ButtonSize.Small) < ButtonMath.Height(ButtonSize.Normal));
            Assert.Equal(ButtonMath.Height(ButtonSize.Normal), ButtonMath.Width(0, ButtonSize.Normal));
            // 10 characters at 16 px: ceil(10 * 16 * 0.55) = 88, plus 24 padding.
            Assert.Equal(112f, ButtonMath.Width(10, ButtonSize.Normal));
        }

        [Fact]
        public void StepperValuesStayInRange()
        {
            Assert.Equal(5, StepperMath.Clamp(5, 1, 10));
            Assert.Equal(1, StepperMath.Clamp(-3, 1, 10));
            Assert.Equal(10, StepperMath.Clamp(11, 1, 10));
            // A range whose max is below its min collapses to the min.
            Assert.Equal(4, StepperMath.Clamp(9, 4, 2));
            Assert.Equal(2, StepperMath.Step(1, 1, 0, 5));
            Assert.Equal(0, StepperMath.Step(0, -1, 0, 5));
            Assert.Equal(5, StepperMath.Step(4, 10, 0, 5));
            // Stepping past int.MaxValue clamps instead of wrapping to a negative number.
            Assert.Equal(int.MaxValue, StepperMath.Step(int.MaxValue, 10, 0, int.MaxValue));
        }
    }
}
