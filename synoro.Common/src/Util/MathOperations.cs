using System;

namespace Synoro.Products.Common.Util
{
    /// <summary>Comparison Operators</summary>
    /// <typeparam name="T">Any comparable</typeparam>
    public class MathOperations<T> where T : IComparable<T>
    {
        /// <summary>Determines whether [number1] is smaller than [number2].</summary>
        /// <param name="number1">The number1.</param>
        /// <param name="number2">The number2.</param>
        /// <returns><c>true</c> if [is lower than] [the specified number1]; otherwise, <c>false</c>.</returns>
        public bool LowerThan(T number1, T number2)
        {
            // All comparisons rely only on CompareTo, so any IComparable type works; a null
            // number1 throws for reference types.
            return number1.CompareTo(number2) < 0;
        }

        /// <summary>
        /// Determines whether [is lower equal than] [the specified number1].
        /// </summary>
        /// <param name="number1">The number1.</param>
        /// <param name="number2">The number2.</param>
        /// <returns>
        ///   <c>true</c> if [is lower equal than] [the specified number1]; otherwise, <c>false</c>.
        /// </returns>
        public bool LowerEqualThan(T number1, T number2)
        {
            // Inclusive variant; equal values return true.
            return number1.CompareTo(number2) <= 0;
        }

        /// <summary>
        /// Determines whether [is greater than] [the specified number1].
        /// </summary>
        /// <param name="number1">The number1.</param>
        /// <param name="number2">The number2.</param>
        /// <returns>
        ///   <c>true</c> if [is greater than] [the specified number1]; otherwise, <c>false</c>.
        /// </returns>
        public bool GreaterThan(T number1, T number2)
        {
            // Strict variant; equal values return false.
            return number1.CompareTo(number2) > 0;
        }

        /// <summary>
        /// Determines whether [is greater equal than] [the specified number1].
        /// </summary>
        /// <param name="number1">The number1.</param>
        /// <param name="number2">The number2.</param>
        /// <returns>
        ///   <c>true</c> if [is greater equal than] [the specified number1]; otherwise, <c>false</c>.
        /// </returns>
        public bool GreaterEqualThan(T number1, T number2)
        {
            // Inclusive variant; equal values return true.
            return number1.CompareTo(number2) >= 0;
        }

        /// <summary>
        /// Checks if a value is (greaterOp min && lowerOp max)
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="min">The minimum.</param>
        /// <param name="max">The maximum.</param>
        /// <param name="greaterOp">The greater OPERATION.</param>
        /// <param name="lowerOp">The lower OPERATION.</param>
        /// <returns>
        ///   <c>true</c> if [is within] [the specified value]; otherwise, <c>false</c>.
        /// </returns>
        public bool CheckWithin(T value, T min, T max, DGCompareOp<T> greaterOp, DGCompareOp<T> lowerOp)
        {
            // The caller picks inclusive or strict bounds by passing the operator delegates, e.g.
            // GreaterEqualThan and LowerThan give the half-open range [min, max): for min 0 and
            // max 10, the value 0 passes and 10 fails.
            return greaterOp(value, min)
                && lowerOp(value, max);
        }

    }
}
