/*
 * Example host for the IxdeNia purchase module: it shows a plain main window, initialises the
 * module with a product id and a logger writing to Trace, hands it analytics and link callbacks
 * that only trace, optionally picks a payment environment, then opens the purchase dialog.
 */
using System;
using System.Diagnostics;
using System.Windows;
using IxdeNia.Helpers;
using IxdeNia.Helpers.Context;
using IxdeNia.Models;

namespace IxdeNiaExample
{
    /// <summary>
    /// The host's part: a main window, the module's set-up, then the purchase dialog.
    /// Arguments: [pid] [default|360|evritra]
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The main window stays open beside the dialog; under the default shutdown mode the
            // process ends once it and every other window are closed.
            MainWindow = new Window { Title = "IxdeNia example", Width = 400, Height = 200 };
            MainWindow.Show();

            // A missing or non-numeric first argument gives pid 0.
            int pid = e.Args.Length > 0 && int.TryParse(e.Args[0], out int value) ? value : 0;
            TSChinesePurchaseInitHelper.InitPurchase(pid, new TraceLogger());
            TSChinesePurchaseInitHelper.GACollect = (category, action, label) => Trace.WriteLine($"GA {category} {action} {label}");
            TSChinesePurchaseInitHelper.FeedBackHandler = () => Trace.WriteLine("FeedBack");
            TSChinesePurchaseInitHelper.JumpWebBuyHandler = () => Trace.WriteLine("JumpWebBuy");
            TSChinesePurchaseInitHelper.PrivacyPolicyHandler = () => Trace.WriteLine("PrivacyPolicy");
            TSChinesePurchaseInitHelper.UserAgreementHandler = () => Trace.WriteLine("UserAgreement");
            // The second argument is compared case-sensitively: only "360" and "evritra" pick
            // their environments, anything else gives Default.
            if (e.Args.Length > 1)
            {
                // Before the dialog opens: the module fixes its server addresses on first use.
                TSChinesePurchaseInitHelper.InitPaymentEnv(e.Args[1] == "360" ? PaymentType.Payment_360 : e.Args[1] == "evritra" ? PaymentType.Payment_Evritra : PaymentType.Default);
            }

            TSChinesePurchaseBaseHelper.ShowPurchaseDialog();
        }

        private sealed class TraceLogger : IPurchaseLogger
        {
            public void Info(string message)
            {
                Trace.WriteLine(message);
            }

            public void Info(string format, params object[] args)
            {
                Trace.WriteLine(string.Format(format, args));
            }

            public void Error(string message, Exception ex)
            {
                Trace.WriteLine(message + " " + ex);
            }
        }
    }
}
