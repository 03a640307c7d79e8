// Stand-in for Cannoli's Unity bootstrap attribute (the Cannoli UI framework, which no registry
// serves).
using System;

namespace Cannoli.UnityBootstrap
{
    /// <summary>
    /// Marks a type for container registration; nothing in this program reads it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public class UnityAttribute : Attribute
    {
        public UnityType Type { get; set; }
    }

    public enum UnityType
    {
        Interface
    }
}
