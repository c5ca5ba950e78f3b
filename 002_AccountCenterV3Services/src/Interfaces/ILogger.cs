/*
 * Four-level logging contract for the service layer, in which only Error takes an optional
 * exception.
 */
using System;

namespace AccountCenterV3.Services.Interfaces
{
    /// <summary>
    /// Logger接口 - 用于服务层日志记录
    /// </summary>
    public interface ILogger
    {
        void Debug(string message);
        void Info(string message);
        void Warn(string message);
        void Error(string message, Exception ex = null);
    }
}
