namespace soutez_521
{
    /// <summary>
    /// Orientation of a combination.
    /// </summary>
    public enum Orientation
    {
        /// <summary>
        /// Horizontal lines run along one row (Y varies); vertical lines along one column.
        /// </summary>
        Horizontal = 0,
        Vertical = 1,
    }
}
