using System;
using System.ComponentModel;

namespace Core
{
    /// <summary>
    /// 進捗を「処理済み件数 / 全件数」で報告できるBackgroundWorkerです。
    /// SetMaxValueで全件数を決め、ImageProgress_AddValueで処理済み件数を進めると、百分率と件数をReportProgressで通知します。
    /// </summary>
    public class BackgroundWorkerCustom : BackgroundWorker
    {
        /// <summary>
        /// With the defaults of 100 and 0, the percent equals the value until SetMaxValue is
        /// called.
        /// </summary>
        private long maxValue = 100;
        private long currentValue = 0;

        public BackgroundWorkerCustom()
        {
            // ReportProgress throws when WorkerReportsProgress is false, so it is enabled here.
            this.WorkerReportsProgress = true;
            this.WorkerSupportsCancellation = true;
        }

        /// <summary>全件数</summary>
        public long MaxValue { get { return maxValue; } }

        /// <summary>処理済み件数</summary>
        public long CurrentValue { get { return currentValue; } }

        /// <summary>全件数を設定し、処理済み件数を0に戻します。</summary>
        public void SetMaxValue(long maxValue)
        {
            this.maxValue = maxValue;
            this.currentValue = 0;
            ReportCurrent();
        }

        /// <summary>処理済み件数をaddValueだけ進めます。全件数は超えません。</summary>
        public void ImageProgress_AddValue(long addValue)
        {
            // Clamped to the maximum, e.g. 95 plus 10 with a maximum of 100 gives 100.
            currentValue = Math.Min(currentValue + addValue, maxValue);
            ReportCurrent();
        }

        /// <summary>処理済み件数をvalueにします。全件数は超えません。</summary>
        public void ReportProgress_SetValue(long value)
        {
            currentValue = Math.Min(value, maxValue);
            ReportCurrent();
        }

        private void ReportCurrent()
        {
            // Integer percent, e.g. 1 of 3 gives 33. A maximum of 0 or less reports 0 instead of
            // dividing by zero.
            int percent = maxValue > 0 ? (int)(currentValue * 100 / maxValue) : 0;
            // While the worker is not running, only the counters change and no progress event is
            // raised.
            if (this.IsBusy)
            {
                this.ReportProgress(percent, currentValue);
            }
        }
    }
}
