namespace TorbeRo.Helper
{
    public class CommonEnums
    {
        /// <summary>
        /// The days as WorkingHour.Day numbers them.
        /// </summary>
        public enum DayTypes
        {
            Monday = 1,
            Tuesday = 2,
            Wednesday = 3,
            Thursday = 4,
            Friday = 5,
            Saturday = 6,
            Sunday = 7
        }
    }
}
