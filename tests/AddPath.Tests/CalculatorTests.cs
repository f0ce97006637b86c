/*
 * Checks Expression.Evaluate. Good input returns true with its value, keeping operator precedence
 * and parentheses. Malformed input returns false with NaN.
 */
using TalveLix;
using Xunit;

namespace AddPath.Tests
{
    /// <summary> The Developer tab's calculator box (Expression.Evaluate) </summary>
    public class CalculatorTests
    {
        /// <summary>
        /// 2+3*4 is 2+12 = 14 because * binds first, (2+3)*4 is 5*4 = 20, and -10/4 shows a leading
        /// minus.
        /// </summary>
        [Theory]
        [InlineData("2+3*4", 14)]
        [InlineData("(2+3)*4", 20)]
        [InlineData("-10/4", -2.5)]
        public void ExpressionIsEvaluatedWithPrecedenceAndParentheses(string expression, double expected)
        {
            Assert.True(Expression.Evaluate(expression, out double result));
            Assert.Equal(expected, result);
        }

        [Fact]
        public void MalformedExpressionGivesNaN()
        {
            Assert.False(Expression.Evaluate("2+*", out double result));
            Assert.True(double.IsNaN(result));
        }
    }
}
