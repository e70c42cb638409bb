/*
 * Values stored by DayOfWeekTest.DayOfWeek; the explicit numbers fix what is persisted.
 */
namespace CalviNor.LogicalTests.Domain
{
    public enum DayOfWeekTypes
    {
        Domingo = 1,
        DiaUtil = 2, 
        Sabado = 7
    }
}
