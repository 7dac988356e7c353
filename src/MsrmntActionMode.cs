/*
 * Enumerates the kind of change applied to a measurement, with none as zero.
 */
namespace cyreLor
{
    public enum MsrmntActionMode
    {
        mamNone = 0,
        mamAdd = 1,
        mamModify = 2,
        mamDelete = 3

    }
}
