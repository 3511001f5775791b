/*
 * Holds three boolean flags and one key string as plain settable properties, with no logic.
 */
namespace Spider
{
    public class ApiSettings
    {
        public bool IsGetPageSpeedData { get; set; }
        public bool IsGetPageSpeedDataForAll { get; set; }
        public string PageSpeedAPiKey { get; set; }
        public bool IsPageSpeedApiCheck { get; set; }
    }
}
