namespace VELTEVIK.Types
{
    using System;

    /// <summary>
    /// Serializable with a protected parameterless constructor so serializers can build instances,
    /// while code outside the class hierarchy must supply a valid month number.
    /// </summary>
    [Serializable()]
    public class VeltevikTaskSchedulerCheckedMonth
    {
        /// <summary>
        /// Month number 1 - January, 12 - December
        /// </summary>
        private int _MonthNumber;

        /// <summary>
        /// Default constructor
        /// </summary>
        protected VeltevikTaskSchedulerCheckedMonth()
        {
        }

        /// <summary>
        /// Initializes a new instance of the VeltevikTaskSchedulerCheckedMonth class
        /// </summary>
        /// <param name="monthNumber">Month number 1 - January, 12 - December</param>
        /// <param name="isChecked">IsChecked value corresponding to the month</param>
        public VeltevikTaskSchedulerCheckedMonth(int monthNumber, bool isChecked)
        {
            // Goes through the validating setter so an instance can never hold a month outside 1
            // to 12.
            this.SetMonthNumber(monthNumber);
            this.IsChecked = isChecked;
        }

        /// <summary>
        /// Gets or sets month number 1 - January, 12 - December
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if set value is not from 1 to 12</exception>
        public int MonthNumber
        {
            get { return _MonthNumber; }
            set { this.SetMonthNumber(value); }
        }

        /// <summary>
        /// Gets or sets a boolean value specifying whether the scheduler will run in the corresponding month
        /// </summary>
        public bool IsChecked { get; set; }

        /// <summary>
        /// Validates and sets month number
        /// </summary>
        /// <param name="monthNumber">Month number 1 - January, 12 - December</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if set value is not from 1 to 12</exception>
        private void SetMonthNumber(int monthNumber)
        {
            // Valid range is 1 to 12, the same numbering as DateTime.Month, so values can be
            // compared with it directly.
            if (monthNumber < 1 || monthNumber > 12)
            {
                throw new ArgumentOutOfRangeException("monthNumber", "month number must be an integer from 1 to 12");
            }
            _MonthNumber = monthNumber;
        }
    }
}
