/*
 * Base for bindable models, holding running, stopping and result state. Each setter stores its
 * value and raises a change notification by name through BindBase. The integer result doubles as
 * an EnumResultType, and CurrentOperate records the operation type without raising a notification.
 */
using CommonRegister.Enums;
using TS.MvvmLight;

namespace CommonRegister.Models
{
    internal class ViewDataBase : BindBase
    {
        private bool _isStopping;
        /// <summary>
        /// 任务是否正在停止
        /// </summary>
        public bool IsStopping
        {
            get { return _isStopping; }
            set
            {
                _isStopping = value;
                RaisePropertyChanged("IsStopping");
            }
        }

        private bool _isRunning;
        /// <summary>
        /// 是否正在运行任务
        /// </summary>
        public bool IsRunning
        {
            get { return _isRunning; }
            set
            {
                _isRunning = value;
                RaisePropertyChanged("IsRunning");
            }
        }

        private int _resultValue;
        /// <summary>
        /// 返回结果值
        /// </summary>
        public int ResultValue
        {
            get { return _resultValue; }
            set
            {
                _resultValue = value;
                RaisePropertyChanged("ResultValue");
                // ResultType is computed from _resultValue, so it must be announced whenever
                // ResultValue changes.
                RaisePropertyChanged("ResultType");
            }
        }

        /// <summary>
        /// 返回结果类型
        /// </summary>
        public EnumResultType ResultType
        {
            // The cast does not check the enum range; an integer with no named member still comes
            // back as that value.
            get { return (EnumResultType)_resultValue; }
        }

        private RunInfo _resultInfo;
        /// <summary>
        /// 返回运行结果
        /// </summary>
        public RunInfo ResultInfo
        {
            get { return _resultInfo; }
            set
            {
                _resultInfo = value;
                RaisePropertyChanged("ResultInfo");
            }
        }

        /// <summary>
        /// Settable only within the assembly, and it raises no change, so bindings do not see
        /// updates.
        /// </summary>
        public EnumCommonRegisterOperateType CurrentOperate { get; internal set; }
    }
}
