namespace TelneMex.DesignTemplates
{
    /// <summary>
    /// Design kinds a presentation pattern can have. Kinetic slides are animated, so their
    /// elements can not be dragged on the render canvas.
    /// </summary>
    public enum PatternType
    {
        Basic,
        Kinetic
    }
}
