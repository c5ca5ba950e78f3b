using System;

namespace IxdeNia.Helpers.Context
{
    /// <summary>
    /// 宿主程序提供的日志（TSChinesePurchaseInitHelper.InitPurchase 传入）
    /// </summary>
    public interface IPurchaseLogger
    {
        void Info(string message);

        void Info(string format, params object[] args);

        void Error(string message, Exception ex);
    }
}
