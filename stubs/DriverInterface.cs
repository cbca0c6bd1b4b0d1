// Stand-in for the programmer host's driver settings: the attribute that marks a property for
// the host's settings, and the performance contract that algorithms implement.
using System;

namespace AlbeRo.Viper.DriverInterface
{
    public enum ConfigurationAccess
    {
        VisibleAndEditable
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigurableAttribute : Attribute
    {
        public ConfigurableAttribute(ConfigurationAccess access)
        {
            Access = access;
        }

        public ConfigurationAccess Access { get; }
    }
}

namespace AlbeRo.Viper.DriverInterface.Driver
{
    public interface IDriverPerformance
    {
    }
}
