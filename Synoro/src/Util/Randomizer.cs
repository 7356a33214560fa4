using System;
using System.Collections.Generic;

namespace Synoro.Util
{
    /// <summary>
    /// Fast recurrent pseudo random number generator based on a cyclic buffer.
    /// </summary>
    public sealed class Randomizer
    {
        /// <summary>
        /// Additive lagged generator: each output is the sum of two earlier buffer entries. Buffer
        /// size and start positions belong together; see FillCyclicBuffer.
        /// </summary>
        private const int InternalBufferSize = 55;
        private const uint MultConst1 = 172790621;

        private uint[] mCyclicBuffer;
        private int mPos0;
        private int mPos1;
        private int mPos2;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Randomizer()
        {
            // We get a unique id for this instance
            int seed = System.Threading.Interlocked.Increment(ref mGlobalSeed);
            FillCyclicBuffer((uint)seed);
        }

        /// <summary>
        /// Constructor which accepts seed.
        /// </summary>
        /// <remarks>The supplied seed is used to initialize the cyclic buffer and positions.</remarks>
        public Randomizer(uint seed)
        {
            FillCyclicBuffer(seed);
        }

        /// <summary>
        /// Sets the global seed for the class.
        /// </summary>
        /// <param name="seed">The new seed.</param>
        public static void SetGlobalSeed(int seed)
        {
            mGlobalSeed = seed;
        }

        /// <summary>
        /// Returns unsigned random produced using the fast recurrent generator.
        /// </summary>
        /// <returns>The generated random unsigned number.</returns>
        public uint NextUnsigned()
        {
            lock (this)
            {
                return NextUnsignedUnsynchronized();
            }
        }

        /// <summary>
        /// Returns unsigned random produced using the fast recurrent generator.
        /// </summary>
        /// <returns>The generated random unsigned number.</returns>
        /// <remarks>The method does not lock the class and can cause overlapping of the numbers generated 
        /// by multiple threads.</remarks>
        public uint NextUnsignedUnsynchronized()
        {
            mPos0++;
            if (mPos0 >= InternalBufferSize)
                mPos0 = 0;
            mPos1++;
            if (mPos1 >= InternalBufferSize)
                mPos1 = 0;
            mPos2++;
            if (mPos2 >= InternalBufferSize)
                mPos2 = 0;
            // Addition wraps modulo 2^32 in unchecked context. All three positions advance
            // together, so their distances stay fixed (30 and 54 behind mPos0's slot at start).
            mCyclicBuffer[mPos0] = mCyclicBuffer[mPos1] + mCyclicBuffer[mPos2];
            return (uint)mCyclicBuffer[mPos0];
        }

        /// <summary>
        /// Returns a random 32 bit integer.
        /// </summary>
        /// <returns>The generated random number.</returns>
        public int Next()
        {
            lock (this)
            {
                return NextUnsynchronized();
            }
        }

        /// <summary>
        /// Returns a random 32 bit integer.
        /// </summary>
        /// <returns>The generated random number.</returns>
        /// <remarks>The method does not lock the class and can cause overlapping of the numbers generated 
        /// by multiple threads.</remarks>
        public int NextUnsynchronized()
        {
            return NextUnsynchronized(0, int.MaxValue);
        }

        /// <summary>
        ///  Returns a non-negative random number less than the specified maximum (int.MaxValue)
        /// </summary>
        /// <param name="maxValue">the exclusive upper bound of the random number to be generated</param>
        /// <returns>The generated random number.</returns>
        public int Next(int maxValue)
        {
            lock (this)
            {
                return NextUnsynchronized(maxValue);
            }
        }

        /// <summary>
        ///  Returns a non-negative random number less than the specified maximum (int.MaxValue)
        /// </summary>
        /// <param name="maxValue">the exclusive upper bound of the random number to be generated</param>
        /// <returns>The generated random number.</returns>
        /// <remarks>The method does not lock the class and can cause overlapping of the numbers generated 
        /// by multiple threads.</remarks>
        public int NextUnsynchronized(int maxValue)
        {
            return NextUnsynchronized(0, maxValue);
        }

        /// <summary>
        /// Returns a random number within a specified range.
        /// </summary>
        /// <param name="min">The inclusive lower bound of the random number returned.</param>
        /// <param name="max">The exclusive upper bound of the random number returned. maxValue must be greater than or equal minValue.</param>
        public int Next(int min, int max)
        {
            lock (this)
            {
                return NextUnsynchronized(min, max);
            }
        }

        /// <summary>
        /// Returns a random number within a specified range.
        /// </summary>
        /// <param name="min">The inclusive lower bound of the random number returned.</param>
        /// <param name="max">The exclusive upper bound of the random number returned. maxValue must be greater than or equal minValue.</param>
        /// <remarks>The method does not lock the class and can cause overlapping of the numbers generated 
        /// by multiple threads.</remarks>
        public int NextUnsynchronized(int min, int max)
        {
            if (min == max) return min;
            // int.MinValue cast to uint is 2^31, one more than the largest 31-bit value that r can
            // take.
            int RAND_MAX = int.MinValue;

            // For max < min the subtraction wraps to a large uint, so the result is not within
            // [min, max). Callers must keep min <= max.
            uint range = (uint)(max - min);
            if (range > (uint)RAND_MAX)
                return NextWideUnsynchronized(min, range);
            // Rejection sampling removes modulo bias. Example: range 10 gives buckets = 214748364
            // and limit = 2147483640; r values 2147483640..2147483647 are drawn again, so each of
            // the 10 results keeps the same weight.
            uint buckets = ((uint)RAND_MAX / range);
            uint limit = buckets * range;
            uint r;
            do
            {
                // Masking to 31 bits keeps r below 2^31, which matches RAND_MAX.
                r = NextUnsignedUnsynchronized() & 0x7fffffff;
            } while (r >= limit);
            return (int)(r / buckets) + min;
        }

        /// <summary>
        /// min plus a value below range, for a range above 2^31 where the buckets below would be 0.
        /// </summary>
        int NextWideUnsynchronized(int min, uint range)
        {
            uint v;
            do
            {
                v = NextUnsignedUnsynchronized();
            } while (v >= range);
            return (int)((uint)min + v);
        }

        /// <summary>
        /// Returns an inclusive random numbers "within a specified range".
        /// </summary>
        public int Range(int min, int max)
        {
            lock (this)
            {
                return RangeUnsynchronized(min, max);
            }
        }

        /// <summary>
        /// Returns an inclusive random numbers "within a specified range".
        /// </summary>
        /// <remarks>The method does not lock the class and can cause overlapping of the numbers generated 
        /// by multiple threads.</remarks>
        public int RangeUnsynchronized(int min, int max)
        {
            int RAND_MAX = int.MinValue;

            // Inclusive upper bound, so one is added. For min = int.MinValue and max =
            // int.MaxValue the range wraps to 0 and the division by zero throws.
            uint range = (uint)(max - min + 1);
            if (range > (uint)RAND_MAX)
                return NextWideUnsynchronized(min, range);
            uint buckets = ((uint)RAND_MAX / range);
            uint limit = buckets * range;
            uint r;
            do
            {
                r = NextUnsignedUnsynchronized() & 0x7fffffff;
            } while (r >= limit);
            return (int)(r / buckets) + min;
        }

        /// <summary>
        /// Returns random double in [0; 1].
        /// </summary>
        /// <returns>The generated random double number.</returns>
        public double NextDouble()
        {
            lock (this)
            {
                return NextDoubleUnsynchronized();
            }
        }
        
        /// <summary>
        /// Returns random double in [0; 1].
        /// </summary>
        /// <returns>The generated random double number.</returns>
        /// <remarks>The method does not lock the class and can cause overlapping of the numbers generated 
        /// by multiple threads.</remarks>
        public double NextDoubleUnsynchronized()
        {
            // Dividing by 2^32 - 1 lets both 0 and 1 occur, so the interval is closed at both
            // ends.
            return ((double)NextUnsignedUnsynchronized()) / 4294967295.0;
        }

        /// <summary>
        /// Returns boolean that is "true" with the specified probability.
        /// </summary>
        /// <param name="probability">The probability of generating "true".</param>
        /// <returns>The generated random boolean number.</returns>
        public bool NextBool(double probability)
        {
            lock (this)
            {
                return NextBoolUnsynchronized(probability);
            }
        }
        
        /// <summary>
        /// Returns boolean that is "true" with the specified probability.
        /// </summary>
        /// <param name="probability">The probability of generating "true".</param>
        /// <returns>The generated random boolean number.</returns>
        /// <remarks>The method does not lock the class and can cause overlapping of the numbers generated 
        /// by multiple threads.</remarks>
        public bool NextBoolUnsynchronized(double probability)
        {
            // A probability <= 0 never yields true. A probability > 1 always does. Exactly 1 can
            // still give false only when the draw is exactly 1.0.
            return NextDoubleUnsynchronized() < probability;
        }

        /// <summary>
        /// Time-based starting value, from 0 to 59999, so runs differ unless SetGlobalSeed is
        /// called before any instance is created.
        /// </summary>
        private static int mGlobalSeed = System.DateTime.Now.Second * 1000 + System.DateTime.Now.Millisecond;

        private void FillCyclicBuffer(uint seed)
        {
            mCyclicBuffer = new uint[InternalBufferSize];

            // Initialization by a simple multiplicative random number generator.
            //
            // Initial values are not important at all, because they will be mixed in 
            // subsequent calls.
            for (int i = 0; i < InternalBufferSize; i++)
            {
                // Linear congruential step, wrapping modulo 2^32. The +1 means a zero seed still
                // gives a nonzero buffer.
                seed = seed * MultConst1 + 1;
                mCyclicBuffer[i] = seed;
            }

            // Initial values of indexes are set to preset values.
            //
            // NOTE: in case InternalBufferSize is changed, indexes must be changed too.
            mPos0 = 0;
            // These positions are fixed relative to InternalBufferSize 55; mPos2 = 54 is the last
            // slot.
            mPos1 = 30;
            mPos2 = 54;
        }

        public void RandomShuffle<T>(IList<T> list)
        {
            // Next takes the lock on every draw, not once for the whole shuffle, so draws from
            // other threads may interleave.
            InternalRandomShuffle(list, Next);
        }

        public void RandomShuffleUnsynchronized<T>(IList<T> list)
        {
            InternalRandomShuffle(list, NextUnsynchronized);
        }

        /// <summary>
        /// Fisher-Yates shuffle. func(n + 1) picks k in [0, n], so any element, including position
        /// n itself, can be swapped into place n. Lists with 0 or 1 items are left unchanged.
        /// </summary>
        private void InternalRandomShuffle<T>(IList<T> list, Func<int, int> func)
        {
            int n = list.Count;
            while (n > 1)
            {
                n--;
                int k = func(n + 1);
                T temp = list[k];
                list[k] = list[n];
                list[n] = temp;
            }
        }
    }
}
