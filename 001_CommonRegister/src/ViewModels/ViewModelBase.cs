/*
 * Base classes that run view-model operations and broadcast their progress. The non-generic class
 * links each instance's virtual started, ended and result handlers to three static delegates and
 * maps its commands to virtual Refresh, ViewLoaded and ViewUnLoaded. The generic class owns a
 * Model of type T and runs work through SyncRunWithEvents, which raises started, runs the
 * function, writes the code to Model.ResultValue and raises ended. MultiThreadRun does this on a
 * task, while RunSingleStepMethod adds a one-at-a-time guard and a result event. VMCommand adapts
 * delegates to ICommand.
 */
using System;
using System.Windows.Input;
using CommonRegister.Enums;
using CommonRegister.Helpers;
using CommonRegister.Models;
using TS.MvvmLight;

namespace CommonRegister.ViewModels
{
    internal class ViewModelBase : BindBase
    {
        internal ViewModelBase()
        {
            InitEventActions();
        }

        /// <summary>
        /// Each read returns a new command wrapping Refresh with no predicate, so it is always
        /// executable.
        /// </summary>
        public VMCommand RefreshCommand
        {
            get { return new VMCommand(Refresh); }
        }

        public VMCommand ViewLoadedCommand
        {
            get { return new VMCommand(ViewLoaded); }
        }

        public VMCommand ViewUnLoadedCommand
        {
            get { return new VMCommand(ViewUnLoaded); }
        }

        #region VM Event Actions

        /// <summary>
        /// Static, so shared by all view models: raising one calls the handler of every instance
        /// constructed so far.
        /// </summary>
        public static Action<EnumCommonRegisterOperateType, VMArg<object, bool>, ViewDataBase> VMActionProcessStartedWithArg { get; set; }
        public static Action<EnumCommonRegisterOperateType, ViewDataBase> VMActionProcessEnded { get; set; }
        public static Action<EnumResultType, ViewDataBase> VMActionResult { get; set; }

        /// <summary>
        /// Called from the constructor, so each new instance adds its handlers; nothing in this
        /// class removes them, and the static delegates keep every subscribed instance reachable.
        /// </summary>
        private void InitEventActions()
        {
            try
            {
                VMActionProcessStartedWithArg += (o, b, d) =>
                 {
                     VMOperateStarted(o, b, d);
                 };
                VMActionProcessEnded += (o, d) =>
                 {
                     VMProcessEnded(o, d);
                 };
                VMActionResult += (r, d) =>
                 {
                     VMResult(r, d);
                 };
            }
            catch (Exception)
            {
            }

        }
        protected virtual void VMOperateStarted(EnumCommonRegisterOperateType operatetype, VMArg<object, bool> arg,
            ViewDataBase viewdata)
        {

        }

        protected virtual void VMProcessEnded(EnumCommonRegisterOperateType operatetype, ViewDataBase viewData)
        {

        }
        protected virtual void VMResult(EnumResultType resultType, ViewDataBase viewData)
        {
        }
        #endregion


        #region  Main main methods
        #region Command methods
        protected virtual void Refresh(object para)
        {

        }
        protected virtual void ViewLoaded(object para)
        {

        }
        protected virtual void ViewUnLoaded(object para)
        {

        }

        #endregion
        #endregion
    }

    internal class ViewModelBase<T> : ViewModelBase where T : ViewDataBase
    {
        /// <summary>
        /// Builds Model through T's parameterless constructor; if that throws, the error is logged
        /// and Model stays null.
        /// </summary>
        internal ViewModelBase()
        {
            try
            {
                T temp = (T)Activator.CreateInstance(typeof(T));
                if (temp != null)
                {
                    Model = temp;
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteErrorLog($"Create viewModel Instance exception:{e.Message},type={GetType()}");
            }

        }
        public T Model { get; protected set; }

        private int OnVMProcessStarted(EnumCommonRegisterOperateType operateType, object arg = null)
        {
            Model.CurrentOperate = operateType;
            // ReturnObj starts true; any started handler may set it false to veto the operation,
            // which then returns 200005 without running the function.
            VMArg<object,bool> processArg=new VMArg<object, bool>(arg){ReturnObj = true};
            LogHelper.WriteLog($"ViewModel Process Started: operate={operateType},type={GetType()}");
            VMActionProcessStartedWithArg?.Invoke(operateType, processArg, Model);
            if (!processArg.ReturnObj)
            {
                return 200005;
            }
            return 0;
        }
        private void OnVMProcessComplete(EnumCommonRegisterOperateType operateType,int res)
        {
            Model.ResultValue = res;
            LogHelper.WriteLog(
                $"ViewModel Process Completed: operate={operateType},Result Code={res},Result Type={Model.ResultType},Class type={GetType()}");
            VMActionProcessEnded?.Invoke(operateType, Model);
        }
        private void OnVMReturnResult()
        {
            
            VMActionResult?.Invoke(Model.ResultType, Model); 
        }

        /// <summary>
        /// For operation bodies to poll: a pending stop sets ResultValue to 200001, and any nonzero
        /// ResultValue, including a code written earlier, makes this return true.
        /// </summary>
        protected bool OnVMNeedStop()
        {
            if (Model.IsStopping)
            {
                Model.ResultValue = 200001;
            }
            return Model.ResultValue != 0;
        }
        /// <summary>
        /// The ended event is raised in every case: after a veto with 200005, after an exception
        /// from a started handler or from func with 200003, or otherwise with func's own code.
        /// </summary>
        protected int SyncRunWithEvents(EnumCommonRegisterOperateType oper, Func<int> func, object arg = null,
            bool isMultiThread = false)
        {
            int result;
            try
            {
                result = OnVMProcessStarted(oper, arg);
                if (result == 0 && func != null)
                {
                    result = func();
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteErrorLog($"RunAction {oper} Exception:{e.Message},type={GetType()}");
                result = 200003;
            }
            OnVMProcessComplete(oper, result);
            return result;
        }

        /// <summary>
        /// Returns at once; the events and func run on a task started by Task.Factory.StartNew, so
        /// the caller does not wait for them.
        /// </summary>
        protected void MultiThreadRun(EnumCommonRegisterOperateType oper, Func<int> func, object arg = null)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                SyncRunWithEvents(oper, func, arg, true);
            });
        }
        private void SingleThreadRun(Func<int> func)
        {
            // The IsRunning check and the set happen under one lock on the calling thread, so of
            // two calls close together only the first starts.
            lock (Model)
            {
                if (Model.IsRunning)
                {
                    LogHelper.WriteLog($"the method {func.Method.Name} of {GetType().Name} will not run.Because this is running now.");
                    return;
                }
                Model.IsRunning = true;
            }
            System.Threading.Tasks.Task.Factory.StartNew(
               () =>
                  {
                      // Clears any stop request made before the task began, so only a stop issued
                      // while func runs turns the result into 200001.
                      Model.IsStopping = false;
                      Model.ResultValue = 0;
                      int res = 0;
                      try
                      {
                          res = func();
                      }
                      catch (Exception e)
                      {
                          LogHelper.WriteErrorLog($"RunAction {func.Method.Name} Exception:{e.Message},type=" + GetType().Name);
                          res = 200003;
                      }
                      // IsRunning is cleared before the result event, so a result handler may
                      // start the next run.
                      Model.IsRunning = false;
                      if (Model.IsStopping)
                      {
                          res = 200001;
                      }
                     
                      Model.IsStopping = false;
                      Model.ResultValue = res;
                      OnVMReturnResult();
                  });

        }
        /// <summary>
        /// Events come in this order: started, func, ended with ResultValue set, then the result
        /// event carrying Model.ResultType; a call made while a run is in progress is logged and
        /// dropped.
        /// </summary>
        protected void RunSingleStepMethod(EnumCommonRegisterOperateType operateType, Func<int> method)
        {
            SingleThreadRun(() => SyncRunWithEvents(operateType, method));
        }
        /// <summary>
        /// With isShowCancel, a run started by RunSingleStepMethod ends with 200001 and
        /// OnVMNeedStop returns true; act runs on its own task and any exception from it is
        /// discarded.
        /// </summary>
        protected void StopInTask(Action act, bool isShowCancel)
        {
            if (isShowCancel)
            {
                Model.IsStopping = true;
            }
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    act?.Invoke();
                }
                catch
                {
                }
            });
        }
    }

    internal class VMCommand : ICommand
    {
        private Func<object, bool> _canExecute;
        private Action<object> _execute;
        public VMCommand(Action<object> execute) : this(execute, null)
        {

        }
        public VMCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }
        /// <summary>
        /// Forwards subscriptions to CommandManager.RequerySuggested only when a predicate exists;
        /// without one the command is always executable and subscribers are not kept.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (_canExecute != null)
                {
                    CommandManager.RequerySuggested += value;
                }
            }
            remove
            {
                if (_canExecute != null)
                {
                    CommandManager.RequerySuggested -= value;
                }
            }
        }
        public bool CanExecute(object parameter)
        {
            if (_canExecute == null)
                return true;
            else
                return _canExecute(parameter);
        }
        /// <summary>
        /// Checks CanExecute again, so a call made while the predicate returns false does nothing,
        /// and a null action also does nothing.
        /// </summary>
        public void Execute(object parameter)
        {
            if (_execute != null && CanExecute(parameter))
            {
                _execute(parameter);
            }
        }
    }
}
