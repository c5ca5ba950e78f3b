/*
 * Reports a test environment when a file named actest sits beside the assembly; any exception
 * counts as not a test environment.
 */
using System;
using System.IO;

namespace IxdeNia.Helpers.Context
{
    /// <summary>
    /// 运行环境
    /// </summary>
    public static class ContextHelper
    {
        /// <summary>
        /// 测试环境：程序集旁有 actest 文件
        /// </summary>
        public static bool IsTestEnv()
        {
            try
            {
                // A null directory becomes "", so the check falls back to a relative "actest" in
                // the current directory.
                string dir = Path.GetDirectoryName(typeof(ContextHelper).Assembly.Location);
                return File.Exists(Path.Combine(dir ?? "", "actest"));
            }
            catch (Exception ex)
            {
                AidedBase.LogProt?.Error("IsTestEnv:", ex);
                return false;
            }
        }
    }
}
