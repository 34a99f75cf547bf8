using System;

namespace DiFramework {
    /// <summary>
    /// A factory that answers for one key; InjectionSwitch picks among them by Type.
    /// </summary>
    public interface IFactory<T> {
        T Type { get; }
    }

    /// <summary>
    /// Marks a field that a container fills with the implementations it knows.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class InjectionAttribute : Attribute {
    }
}
