using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace Security.Tests
{
    /// <summary>
    /// Mono has no WPF. Classes that keep WPF types in their fields (a Window, a TextBox, a
    /// Visibility) cannot load without those types, even where no window is made; this hands Mono
    /// types of those names in placeholder PresentationCore and PresentationFramework assemblies
    /// when the real ones cannot be found. They are empty but for Application.Current, which is
    /// null, and the Thickness and WindowInteropHelper constructors, which keep nothing (the handle
    /// is zero); other WPF members still cannot be called.
    /// </summary>
    internal static class WpfTypeLoad
    {
        private static readonly Dictionary<string, Assembly> placeholders = new Dictionary<string, Assembly>();

        internal static void Allow()
        {
            lock (placeholders)
            {
                if (placeholders.Count > 0) { return; }
                ModuleBuilder core = Placeholder("PresentationCore");
                EnumBuilder visibility = core.DefineEnum("System.Windows.Visibility", TypeAttributes.Public, typeof(int));
                visibility.DefineLiteral("Visible", 0);
                visibility.DefineLiteral("Hidden", 1);
                visibility.DefineLiteral("Collapsed", 2);
                visibility.CreateType();
                ModuleBuilder framework = Placeholder("PresentationFramework");
                Type window = framework.DefineType("System.Windows.Window", TypeAttributes.Public).CreateType();
                framework.DefineType("System.Windows.Controls.TextBox", TypeAttributes.Public).CreateType();
                framework.DefineType("System.Windows.Controls.UserControl", TypeAttributes.Public).CreateType();
                framework.DefineType("System.Windows.Controls.Grid", TypeAttributes.Public).CreateType();
                // A view model keeps a Thickness in a field: the placeholder keeps no value.
                TypeBuilder thickness = framework.DefineType("System.Windows.Thickness", TypeAttributes.Public | TypeAttributes.Sealed, typeof(ValueType));
                thickness.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { typeof(double), typeof(double), typeof(double), typeof(double) }).GetILGenerator().Emit(OpCodes.Ret);
                thickness.CreateType();
                // A view model takes a window's handle in the method that also checks the submit: the placeholder has none.
                TypeBuilder interop = framework.DefineType("System.Windows.Interop.WindowInteropHelper", TypeAttributes.Public);
                interop.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new Type[] { window }).GetILGenerator().Emit(OpCodes.Ret);
                ILGenerator handle = interop.DefineMethod("get_Handle", MethodAttributes.Public, typeof(IntPtr), Type.EmptyTypes).GetILGenerator();
                handle.Emit(OpCodes.Ldsfld, typeof(IntPtr).GetField("Zero"));
                handle.Emit(OpCodes.Ret);
                interop.CreateType();
                // A localization service hands out its ResourceDictionary: the placeholder is never made.
                framework.DefineType("System.Windows.ResourceDictionary", TypeAttributes.Public).CreateType();
                framework.DefineType("System.Windows.Data.IValueConverter", TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract).CreateType();
                // No WPF application runs here: Application.Current is null, and the code's own null checks skip what needs one.
                TypeBuilder application = framework.DefineType("System.Windows.Application", TypeAttributes.Public);
                ReturnNull(application.DefineMethod("get_Current", MethodAttributes.Public | MethodAttributes.Static, application, Type.EmptyTypes));
                ReturnNull(application.DefineMethod("TryFindResource", MethodAttributes.Public, typeof(object), new[] { typeof(object) }));
                application.CreateType();
                AppDomain.CurrentDomain.AssemblyResolve += (s, e) => placeholders.TryGetValue(new AssemblyName(e.Name).Name, out Assembly placeholder) ? placeholder : null;
            }
        }

        private static void ReturnNull(MethodBuilder method)
        {
            ILGenerator il = method.GetILGenerator();
            il.Emit(OpCodes.Ldnull);
            il.Emit(OpCodes.Ret);
        }

        private static ModuleBuilder Placeholder(string name)
        {
            AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Run);
            placeholders[name] = builder;
            return builder.DefineDynamicModule(name);
        }
    }
}
