using AlbeRo.Viper.DriverInterface;
using AlbeRo.Viper.DriverInterface.Driver;

namespace AlgoFoundation
{
    /// <summary>
    /// Class for programming performance specs.
    /// </summary>
    public class AlgoPerformance : IDriverPerformance
    {
        /// <summary>
        /// Constructor.
        ///
        /// Note that these default values allow math easily
        /// </summary>
        public AlgoPerformance()
        {
            // Every step starts at the same nonzero value, so summing or scaling the times gives a
            // nonzero total before any are edited. With all five at 0.1, a full cycle sums to 0.5.
            // Because each property is visible and editable, a user can later set any of them,
            // including zero or a negative value.
            this.EraseTime = 0.1;
            this.BlankCheckTime = 0.1;
            this.ProgrammingTime = 0.1;
            this.VerifyTime = 0.1;
            this.OverheadTime = 0.1;
        }

        /// <summary>
        /// The erase time.
        /// </summary>
        [Configurable(ConfigurationAccess.VisibleAndEditable)]
        public double EraseTime { get; set; }

        /// <summary>
        /// The blank check time.
        /// </summary>
        [Configurable(ConfigurationAccess.VisibleAndEditable)]
        public double BlankCheckTime { get; set; }

        /// <summary>
        /// The program time.
        /// </summary>
        [Configurable(ConfigurationAccess.VisibleAndEditable)]
        public double ProgrammingTime { get; set; }

        /// <summary>
        /// The verify time.
        /// </summary>
        [Configurable(ConfigurationAccess.VisibleAndEditable)]
        public double VerifyTime { get; set; }

        /// <summary>
        /// The overhead time.
        /// </summary>
        [Configurable(ConfigurationAccess.VisibleAndEditable)]
        public double OverheadTime { get; set; }
    }
}
