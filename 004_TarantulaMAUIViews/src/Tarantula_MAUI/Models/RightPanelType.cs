namespace Tarantula_MAUI.Models
{
    /// <summary>
    /// The row picked in the upper-right panel, sent as JSON to the views that read it back as
    /// Globals.GetUpperRightSelectedResult.
    /// </summary>
    public class RightPanelType<T1, T2, T3, T4>
    {
        public T1 SelectSectionType { get; set; }
        public T2 FilterType { get; set; }
        public T3 PercentagAndCount { get; set; }
        public T4 CustomData { get; set; }

        public RightPanelType(T1 selectSectionType, T2 filterType, T3 percentagAndCount, T4 customData)
        {
            SelectSectionType = selectSectionType;
            FilterType = filterType;
            PercentagAndCount = percentagAndCount;
            CustomData = customData;
        }
    }
}
