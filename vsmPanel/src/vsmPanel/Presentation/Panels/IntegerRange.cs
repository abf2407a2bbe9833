using System;

namespace vsmPanel.Presentation.Panels
{
    /// <summary>
    /// Can be used to check if an <see cref="System.Int32"/> falls within a range of integers
    /// </summary>
    /// @ingroup Presentation
    internal sealed class IntegerRange
    {
        private readonly int _lowerBound;
        private readonly int _upperBound;

        /// <summary>
        /// Initializes a new instance of the <see cref="IntegerRange"/> class.
        /// </summary>
        /// <param name="lowerBound">lower bound of the range. This value is included in the range.</param>
        /// <param name="upperBound">upper bound of the range. This value is included in the range.</param>
        public IntegerRange(int lowerBound, int upperBound)
        {
            // Equal bounds are accepted and give a range of exactly one value, for example [3;3]
            // contains only 3.
            if (lowerBound > upperBound)
            {
                // Both bounds are inclusive, so a reversed pair such as (5, 2) would describe no
                // integers at all and is rejected here.
                throw new ArgumentOutOfRangeException("upperbound");
            }

            _lowerBound = lowerBound;
            _upperBound = upperBound;
        }

        /// <summary>
        /// Defines whether the specified integer falls within the range.
        /// </summary>
        /// <param name="number">the number to be checked</param>
        /// <returns><b>true</b>number falls within the range. <b>false</b> otherwise</returns>
        public bool IsIn(int number)
        {
            // Both ends are included, so for [2;5] the values 2 and 5 return true while 1 and 6
            // return false.
            return number >= _lowerBound && number <= _upperBound;
        }

        /// <summary>
        /// Defines whether the specified integer is left from the range.
        /// </summary>
        /// <param name="number">The number to be checked</param>
        /// <returns>
        /// <b>true</b>number falls left from from the range. <b>false</b> otherwise
        /// </returns>
        public bool IsLeftFrom(int number)
        {
            // For [2;5], the value 1 is left of the range, and for any number exactly one of the
            // three checks returns true.
            return number < _lowerBound;
        }

        /// <summary>
        /// Defines whether the specified integer is right from the range.
        /// </summary>
        /// <param name="number">the number to be checked</param>
        /// <returns><b>true</b>number falls right from from the range. <b>false</b> otherwise</returns>
        public bool IsRightFrom(int number)
        {
            // For [2;5], the value 6 is right of the range.
            return number > _upperBound;
        }

        /// <summary>
        /// Converts this instance to human-readable string representation
        /// </summary>
        /// <returns>String representing this instance</returns>
        public override string ToString()
        {
            // Prints with square brackets to show both ends are inclusive, for example "[2;5]".
            return string.Format("[{0};{1}]", _lowerBound, _upperBound);
        }
    }
}
