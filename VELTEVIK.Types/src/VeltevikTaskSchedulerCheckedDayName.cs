namespace VELTEVIK.Types
{
    using System;

    /// <summary>
    /// DayName is not validated; any integer cast to DayOfWeek is accepted as it stands.
    /// </summary>
    [Serializable]
    public class VeltevikTaskSchedulerCheckedDayName
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        protected VeltevikTaskSchedulerCheckedDayName()
        {
        }

        /// <summary>
        /// Initializes a new instance of the VeltevikTaskSchedulerCheckedDayName class
        /// </summary>
        /// <param name="dayName">Name of the day of week</param>
        /// <param name="isChecked">IsChecked value corresponding to the day of week</param>
        public VeltevikTaskSchedulerCheckedDayName(DayOfWeek dayName, bool isChecked)
        {
            this.DayName = dayName;
            this.IsChecked = isChecked;
        }

        /// <summary>
        /// Gets or sets name of the day of week
        /// </summary>
        public DayOfWeek DayName { get; set; }

        /// <summary>
        /// Gets or sets a boolean value specifying whether the scheduler will run in the corresponding day of week
        /// </summary>
        public bool IsChecked { get; set; }
    }
}
