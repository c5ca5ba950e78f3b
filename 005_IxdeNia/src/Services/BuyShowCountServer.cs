using System;
using System.Collections.Generic;
using System.Threading;
using IxdeNia.Helpers.Context;

namespace IxdeNia.Services
{
    /// <summary>
    /// 定时记录购买界面弹出次数：每次弹出计数，每10分钟把各 pid 的次数交给统计
    /// </summary>
    public static class BuyShowCountServer
    {
        private const int ReportIntervalMs = 10 * 60 * 1000;
        private static readonly Dictionary<int, int> _showCount = new Dictionary<int, int>();
        private static Timer _reportTimer;

        public static void InitServer(int pid)
        {
            lock (_showCount)
            {
                _showCount[pid] = _showCount.TryGetValue(pid, out int count) ? count + 1 : 1;
                if (_reportTimer == null)
                {
                    _reportTimer = new Timer(_ => Report(), null, ReportIntervalMs, ReportIntervalMs);
                }
            }
        }

        private static void Report()
        {
            try
            {
                lock (_showCount)
                {
                    foreach (KeyValuePair<int, int> item in _showCount)
                    {
                        GAHelpers.GABuyDialogShowCount(item.Key + "_" + item.Value);
                    }
                    _showCount.Clear();
                }
            }
            catch (Exception ex)
            {
                AidedBase.LogProt?.Error("BuyShowCountServer:", ex);
            }
        }
    }
}
