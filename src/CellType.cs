namespace cyreLor
{
    /// <summary>
    /// Kind of a measurement table cell, stored in its "CellType" XProp.
    /// </summary>
    public enum CellType
    {
        Text = 0,
        Number = 1,
        Date = 2,
        Formula = 3,
        SubTotal = 4,
        Picture = 5
    }
}
