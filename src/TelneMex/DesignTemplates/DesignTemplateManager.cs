namespace TelneMex.DesignTemplates
{
    public static class DesignTemplateManager
    {
        /// <summary>
        /// Makes the template of the given design kind; its Id is the kind's name until FromObject
        /// reads a stored one.
        /// </summary>
        public static DesignTemplate Create(PatternType type)
        {
            return new DesignTemplate(type);
        }
    }
}
