/*
 * Turns an enum value into display text by reflecting on its field.
 */
using System;
using System.ComponentModel;

namespace ZENRORIX.Converters
{
    public class EnumDescriptionTypeConverter
    {
        /// <summary>
        /// 枚举值的 [Description] 文本, 没有时为其名称
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attrs = field?.GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];
            // PowerOnModeEnum.Last_off gives "LAST+OFF" and ParallelGroupEnum.A gives "A";
            // (PowerOnModeEnum)7 has no field, so "7" is returned.
            return attrs != null && attrs.Length > 0 ? attrs[0].Description : value.ToString();
        }
    }
}
