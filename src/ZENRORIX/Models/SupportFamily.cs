namespace ZENRORIX.Models
{
    /// <summary>
    /// 支持的电源系列
    /// </summary>
    public enum SupportFamily
    {
        /// <summary>
        /// Order sets the values: IT3140 is 0, IT3130 is 1.
        /// </summary>
        IT3140,
        IT3130,
    }
}
