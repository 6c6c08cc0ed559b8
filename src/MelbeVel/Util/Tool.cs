/*
 * Counts calendar months between two months, ignoring days: November to the next February gives
 * 1*12 + 2 - 11 = 3.
 */
using System;

namespace MelbeVel.Util
{
    public static class Tool
    {
        /// <summary>
        /// 从开始时间所在月到结束时间所在月相隔的月数（同月为 0），按月分表时逐月取表名用
        /// </summary>
        /// <param name="type">"月"</param>
        public static int GetUsedMonth1(string type, DateTime start, DateTime end)
        {
            return (end.Year - start.Year) * 12 + end.Month - start.Month;
        }
    }
}
