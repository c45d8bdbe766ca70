/*
 * Reports a randomly chosen progress value through a progress object and tells the caller whether
 * to stop. When IProgressHelper.Async returns true, the progress is completed first and then false
 * is returned.
 */
using System;
using Mono.Data.Sqlite;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    public class CamDBHelper
    {
        #region 检查是否被取消和显示进度

        /// <summary>
        /// 是否被取消和显示进度
        /// 当需要取消的时候做出响应
        /// 返回false：终止当前操作
        /// 返回true：继续操作 
        /// </summary>
        /// <param name="progress"></param>
        /// <param name="minPercentage"></param>
        /// <param name="maxPercentage"></param>
        /// <returns></returns>
        public static bool DoProgress(IProgress progress, int minPercentage, int maxPercentage)
        {
            // A null progress, or a range where the maximum is below the minimum (for example 50
            // and 40), skips reporting and returns true.
            if (progress != null)
            {
                if (maxPercentage >= minPercentage)
                {
                    Random ran = new Random();
                    // Random.Next excludes the upper bound, so bounds of 10 and 20 give 10 to 19,
                    // while equal bounds such as 30 and 30 give 30.
                    int kmove = ran.Next(minPercentage, maxPercentage);
                    if (IProgressHelper.Async(progress, kmove))
                    {
                        // StepsProgress is closed through FinalComplete, and every other progress
                        // type through FireComplete.
                        if (progress is StepsProgress)
                        {
                            (progress as StepsProgress).FinalComplete();
                        }
                        else
                        {
                            progress.FireComplete();
                        }

                        return false;
                    }
                }
            }
            return true;
        }
        #endregion
    }
}
