// Stand-in for ReactiveUI.Fody's helpers: the [Reactive] attribute. The ReactiveUI.Fody weaver (stubs/ReactiveUI.Fody/ReactiveUI.Fody)
// turns each auto-property so marked, on a class that is an IReactiveObject, into one that raises change notifications.
using System;

namespace ReactiveUI.Fody.Helpers
{
    /// <summary>
    /// Marks an auto-property whose setter the ReactiveUI.Fody weaver makes call RaiseAndSetIfChanged
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
