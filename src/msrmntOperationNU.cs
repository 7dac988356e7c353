namespace cyreLor
{
    /// <summary>
    /// The mode of command execution.
    /// </summary>
	public enum msrmntOperationNU
	{
		/// <summary>
		/// Values 6 and 8 act on one side; values 7 and 9 act on a whole figure.
		/// </summary>
		moNone = 0,
		moAdd = 1,
		moDelete = 2,
		moContinue = 3,
        moEdit = 4,
        moModifyFigure = 5,
        moMoveSide = 6,
        moFigure = 7,
        moCopySide = 8,
        moCopyFigure = 9,
        moSplitMsrmnt = 10
	}

}
