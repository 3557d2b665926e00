// Stand-in for MvvmCross (not served here): binding context named by the linker hints; Forms binds
// through BindingContext, so it only holds a data context.
using System;

namespace MvvmCross.Binding.BindingContext
{
    public class MvxTaskBasedBindingContext : IDisposable
    {
        public object DataContext { get; set; }

        public void Dispose() => DataContext = null;
    }
}
