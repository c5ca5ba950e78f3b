/*
 * Base for these views. While a view is loaded, it hooks the instance to the static view model
 * events, finds the hosting DialogBase, runs a load hook, and sets flow direction from IsArabel.
 * On unload it detaches from those events. The default load hook runs the view model's loaded
 * command. Operation start reaches subclass hooks synchronously, while process end and result are
 * queued on the dispatcher. An exception in any hook is logged, not propagated.
 */
using CommonRegister.Enums;
using CommonRegister.Helpers;
using CommonRegister.Models;
using CommonRegister.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CommonRegister.Views.ViewControls
{
    public class ViewControlBase : UserControl
    {
        public ViewControlBase()
        {
            // Subscribing in the constructor makes every load and unload of the same instance
            // re-run the attach and detach below.
            this.Loaded += ViewsBase_Loaded;
            this.Unloaded += ViewsBase_Unloaded;

        }
        //////////////////////////////////////////////////////////////////////////
        public DialogBase ParentWindow { get; private set; }
        //////////////////////////////////////////////////////////////////////////
        #region view
        private void ViewsBase_Loaded(object sender, RoutedEventArgs e)
        {
            LogHelper.WriteLog(string.Format("View loaded.type={0}", this.GetType()));
            // Assigned before OnViewLoad so overrides can use it. It is null when the host window
            // is not a DialogBase.
            ParentWindow = Window.GetWindow(this) as DialogBase;
            // The events are static and keep this view reachable until the Unloaded handler
            // removes them.
            ViewModelBase.VMActionProcessStartedWithArg += VMOperateStarted;
            ViewModelBase.VMActionProcessEnded += VMProcessEnded;
            ViewModelBase.VMActionResult += VMResult;

            try
            {
                try
                {
                    // OnViewLoad and the flow direction setting share one try block, so a failing
                    // hook also skips the layout direction.
                    this.OnViewLoad(sender);

                    if (ResourceDictionaryHelper.IsArabel)
                    {
                        HelpersInternal.ViewHelper.SetFlowDirection(this, FlowDirection.RightToLeft);
                    }
                    else
                    {
                        HelpersInternal.ViewHelper.SetFlowDirection(this, FlowDirection.LeftToRight);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteErrorLog("ViewsBase_Loaded.OnViewLoad() exception:{0},type={1}", ex.Message, this.GetType());
                }

            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog("ViewsBase_Loaded exception:{0},type={1}", ex.Message, this.GetType());
            }
        }

        private void ViewsBase_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Detaching comes first, so the events are released even if the unload hook then
                // throws.
                ViewModelBase.VMActionProcessStartedWithArg -= VMOperateStarted;
                ViewModelBase.VMActionProcessEnded -= VMProcessEnded;
                ViewModelBase.VMActionResult -= VMResult;
                this.OnviewUnloaded();
                LogHelper.WriteLog(string.Format("View Unloaded.type={0}", this.GetType()));

            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog("ViewsBase_UnLoaded exception:{0},type={1}", ex.Message, this.GetType());
            }
        }
        /// <summary>
        /// Invoke closes synchronously on the UI thread. It relies on ParentWindow having been set
        /// by a load.
        /// </summary>
        protected void CloseParentWindow()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ParentWindow.Close();
            }));
        }

        protected void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            this.CloseParentWindow();
        }

        protected virtual void OnViewLoad(object sender)
        {
            // For Loaded the sender is this view, and it is also passed as the command parameter.
            // A missing view model or command does nothing.
            var vm = (sender as FrameworkElement).DataContext as ViewModelBase;
            if (vm != null)
            {
                vm.ViewLoadedCommand?.Execute(sender);
            }
        }
        /// <summary>
        /// Unlike the load path, a null ViewUnLoadedCommand throws here, and the Unloaded handler
        /// logs the exception.
        /// </summary>
        protected virtual void OnviewUnloaded()
        {
            // The view model learns which view closed by its name (accountRoot, logviewRoot).
            (DataContext as ViewModelBase)?.ViewUnLoadedCommand.Execute(Name);
        }
        #endregion
        //////////////////////////////////////////////////////////////////////////
        #region 实现viewmodel接口
        internal virtual void OnViewStartOperate(EnumCommonRegisterOperateType operatetype, VMArg<object, bool> arg, ViewDataBase viewdata)
        {
        }

        /// <summary>
        /// Empty hooks that views override to react to view model progress, completion and results.
        /// </summary>
        internal virtual void OnViewUpdateProgress(EnumCommonRegisterOperateType operateType, double percent, RunInfo progressInfo, ViewDataBase viewdata)
        {
        }

        internal virtual void OnViewProcessEnded(EnumCommonRegisterOperateType operatetype, ViewDataBase viewData)
        {
        }

        internal virtual void OnViewShowResult(EnumResultType iresult, ViewDataBase operateResultInfo)
        {
        }

        /// <summary>
        /// Runs on the raising thread so that a subclass can answer through arg before the event
        /// returns. If the hook throws, arg.ReturnObj is forced to false.
        /// </summary>
        private void VMOperateStarted(EnumCommonRegisterOperateType operatetype, VMArg<object, bool> arg, ViewDataBase viewdata)
        {
            try
            {
                LogHelper.WriteLog(string.Format("View received OperateTypeChanged,operate={0},type={1}", operatetype, this.GetType()));
                OnViewStartOperate(operatetype, arg, viewdata);
            }
            catch (Exception ex)
            {
                arg.ReturnObj = false;
                LogHelper.WriteErrorLog("OnVMOperateTypeChanged exception:{0},type={1}", ex.Message, this.GetType());
            }
        }

        private void VMProcessEnded(EnumCommonRegisterOperateType operatetype, ViewDataBase viewData)
        {
            // BeginInvoke queues the hook on the UI thread at Normal priority and returns at once,
            // so the raiser is not blocked. Exceptions are caught inside the queued action.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    OnViewProcessEnded(operatetype, viewData);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteErrorLog("OnVMProcessComplete exception:{0},type={1}", ex.Message, this.GetType());
                }

            }));
        }

        private void VMResult(EnumResultType resultType, ViewDataBase viewData)
        {
            // Queued like the process end handler, so results are shown in the order they were
            // raised.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    // viewData is dereferenced for logging, so a null result throws and is only
                    // logged.
                    LogHelper.WriteLog(string.Format("View received VMResult,Current Operation={0}, Restult Type={1},type={2}", viewData.CurrentOperate, resultType, this.GetType()));
                    OnViewShowResult(resultType, viewData);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteErrorLog("OnVMResult exception:{0},type={1}", ex.Message, this.GetType());
                }
            }));
        }
        #endregion
    }
}
