// Stand-ins for Enterprise Library's configuration markers, which the formatter classes carry as
// attributes; nothing here reads configuration files.
namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    using System;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ConfigurationElementTypeAttribute : Attribute
    {
        public ConfigurationElementTypeAttribute(Type configurationType)
        {
            ConfigurationType = configurationType;
        }

        public Type ConfigurationType { get; }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    /// <summary>Marks a formatter as a custom one in the configuration.</summary>
    public class CustomFormatterData
    {
    }
}
