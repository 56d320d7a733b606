/*
 * One reading of voltage, current, power, capacity and a status int, stamped with its creation
 * time by default.
 */
using System;

namespace ZENRORIX.Models
{
    /// <summary>
    /// 一次采样
    /// </summary>
    public class SampleModel
    {
        public DateTime Time { get; set; } = DateTime.Now;
        public double Voltage { get; set; }
        public double Current { get; set; }
        public double Power { get; set; }
        public double Capacity { get; set; }
        /// <summary>
        /// STAT:QUES 保护状态位
        /// </summary>
        public int status;
    }
}
