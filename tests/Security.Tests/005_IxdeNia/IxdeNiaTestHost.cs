using System;
using System.Net;
using System.Reflection;
using System.Reflection.Emit;

namespace Security.Tests.IxdeNia
{
    /// <summary>
    /// Lets 005's classes load under Mono and sends their fixed hosts to a local server.
    /// Mono loads the type of every field of a class; TSChinesePurchaseBaseHelper (read by ApiUrlServer)
    /// and the pay page name window types, and PresentationFramework is not there. The assembly given
    /// here in its place holds only those type names and an Application.Current that is null, as in a
    /// process with no WPF application: nothing of WPF runs.
    /// </summary>
    internal static class IxdeNiaTestHost
    {
        private static readonly string[] Hosts =
        {
            "https://data-service.vendor.example/", "http://data-service-test.vendor.example/",
            "https://apis.shop.example/", "https://apis-test.vendor.example/",
            "https://order.shop.example/", "https://order-test.vendor.example/"
        };

        private static readonly Redirect Creator = new Redirect();
        private static Assembly _windowTypes;

        static IxdeNiaTestHost()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                args.Name.StartsWith("PresentationFramework,", StringComparison.Ordinal) ? WindowTypes(args.Name) : null;
            foreach (string host in Hosts)
            {
                WebRequest.RegisterPrefix(host, Creator);
            }
        }

        /// <summary>Requests to the product's hosts go to this base URL (null: to a closed port).</summary>
        public static void ServeFrom(string baseUrl)
        {
            Creator.BaseUrl = baseUrl ?? "http://127.0.0.1:1";
        }

        /// <summary>
        /// Back to the default payment path: TSChinesePurchaseBaseHelper.PaymentType keeps the last
        /// path it saw once no environment is set.
        /// </summary>
        public static void ResetPaymentType()
        {
            global::IxdeNia.Services.Evritra_PayServer.IsEnvInitialized = false;
            typeof(global::IxdeNia.Helpers.TSChinesePurchaseBaseHelper).GetField("_paymentType", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, global::IxdeNia.Models.PaymentType.Default);
        }

        private static Assembly WindowTypes(string name)
        {
            lock (Hosts)
            {
                if (_windowTypes == null)
                {
                    AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Run);
                    ModuleBuilder module = assembly.DefineDynamicModule("PresentationFramework");
                    foreach (string type in new[] { "System.Windows.Window", "System.Windows.Controls.TextBox", "System.Windows.Controls.Grid" })
                    {
                        module.DefineType(type, TypeAttributes.Public | TypeAttributes.Class).CreateType();
                    }
                    TypeBuilder application = module.DefineType("System.Windows.Application", TypeAttributes.Public | TypeAttributes.Class);
                    MethodBuilder current = application.DefineMethod("get_Current", MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.SpecialName, application, Type.EmptyTypes);
                    ILGenerator il = current.GetILGenerator();
                    il.Emit(OpCodes.Ldnull);
                    il.Emit(OpCodes.Ret);
                    application.DefineProperty("Current", PropertyAttributes.None, application, Type.EmptyTypes).SetGetMethod(current);
                    application.CreateType();
                    _windowTypes = assembly;
                }
                return _windowTypes;
            }
        }

        private sealed class Redirect : IWebRequestCreate
        {
            public string BaseUrl { get; set; } = "http://127.0.0.1:1";

            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateHttp(BaseUrl + uri.PathAndQuery);
            }
        }
    }
}
