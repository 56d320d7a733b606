namespace CYRETOR.Models
{
    /// <summary>
    /// 由程序执行的 List 的运行状态 (模拟仪器, 或 ListRunMode 关闭时)
    /// </summary>
    public class ListStatus
    {
        /// <summary>
        /// 已触发, 正在执行
        /// </summary>
        public bool Triggered;
        /// <summary>
        /// 已设置的步 (从 0 起, -1 为尚未设置)
        /// </summary>
        public int Step = -1;
        /// <summary>
        /// 暂停开始的时间 (未暂停为 null)
        /// </summary>
        public System.DateTime? Paused;
    }
}
