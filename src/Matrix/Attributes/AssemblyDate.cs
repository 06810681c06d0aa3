using System;

namespace Matrix.Attributes
{
    /* Easy usage:
     * Just put [assembly: AssemblyDate("yyyyMMdd")] inside AssemblyInfo.cs
     * to apply the attribute to your assembly!
     */
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)] 
    public class AssemblyDate : Attribute
    {
        /// <summary>
        /// The value must be "yyyyMMdd". It is parsed only when Date is read, so a malformed value
        /// throws there and not here.
        /// </summary>
        public AssemblyDate(string val)
        {
            internalValue = val;
        }

        private readonly string internalValue;
        public DateTime Date
        {
            get
            {
                // For example, "20240131" gives the year 2024, month 01 and day 31.
                return new DateTime(
                    int.Parse(internalValue.Substring(0,4)),
                    int.Parse(internalValue.Substring(4,2)),
                    int.Parse(internalValue.Substring(6,2)));
            }
        }
    }
}
