using TelneMex.DesignTemplates;

namespace TelneMex
{
    public static class Constants
    {
        /// <summary>
        /// The pattern of a presentation whose stored pattern Id is not in its template list.
        /// </summary>
        public static readonly DesignTemplate DEFAULT_DESIGN_TEMPLATE = DesignTemplateManager.Create(PatternType.Basic);

        /// <summary>
        /// The stage the editor scene opens in.
        /// </summary>
        public enum SceneMode
        {
            UNKNOWN,
            DESIGN_SETTINGS,
            EDIT_SLIDES,
            PUBLISH
        }
    }
}
