/*
 * Event arguments carrying an input value fixed at construction and a return value that a handler
 * can set.
 */
using System;

namespace CommonRegister.Models
{
    internal class VMArg<T1, T2> : EventArgs
    {
        /// <summary>
        /// 参数
        /// </summary>
        public T1 ParaObj { get; }

        public VMArg(T1 para)
        {
            ParaObj = para;
        }

        public T2 ReturnObj { get; set; }
    }
}
