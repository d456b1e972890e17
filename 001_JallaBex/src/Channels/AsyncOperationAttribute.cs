using System;

namespace JallaBex.Channels
{
    /// <summary>
    /// Marks an operation whose caller awaits the returned Task.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class AsyncOperationAttribute : Attribute
    {
    }
}
