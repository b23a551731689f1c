/*
 * Declares a parameterless update event delegate and three power plan categories.
 */
namespace SOLRATRA.PM.Core
{
    public delegate void ValueUpdatedEventHandler();

    public enum PowerPlanType
    {
        PowerSaver,
        Performance,
        Balanced
    }
}
