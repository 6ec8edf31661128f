using JetBrains.Annotations;

using TelneMex.Models.Presentations;

namespace TelneMex.Storages
{
    /// <summary>
    /// Data Serialize class for Presentation Brief information (Brief file)
    /// </summary>
    public class PresentationBriefFactory : PresentationRelatedModelFactory<PresentationBrief>
    {
        /// <summary>
        /// File name inside each presentation's folder. Renaming it hides briefs already saved
        /// under the old name.
        /// </summary>
        private const string _FILE_NAME = "brief";

        public PresentationBriefFactory([NotNull] IPersistentStorage storage)
            : base(storage)
        {
        }

        protected override string DataPath
        {
            get { return _FILE_NAME; }
        }
    }
}
