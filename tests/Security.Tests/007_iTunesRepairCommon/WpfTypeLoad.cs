using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Security.Tests.iTunesRepairCommon
{
    /// <summary>
    /// Mono has no WPF. iTunesFixHelper keeps the repair window in a static field of type
    /// System.Windows.Window, so loading the class needs that type even where no window is made;
    /// this hands Mono an empty type of that name when PresentationFramework cannot be found.
    /// </summary>
    internal static class WpfTypeLoad
    {
        private static Assembly placeholder;

        internal static void Allow()
        {
            if (placeholder != null) { return; }
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("PresentationFramework"), AssemblyBuilderAccess.Run);
            builder.DefineDynamicModule("PresentationFramework").DefineType("System.Windows.Window", TypeAttributes.Public).CreateType();
            placeholder = builder;
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) => e.Name.StartsWith("PresentationFramework,") ? placeholder : null;
        }
    }
}
