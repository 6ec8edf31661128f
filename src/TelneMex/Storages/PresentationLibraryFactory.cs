/*
 * Loads and saves the single PresentationLibrary model under the fixed path "presentation_list",
 * creating a new one when nothing is stored.
 */
using JetBrains.Annotations;

using TelneMex.Models.Presentations;

namespace TelneMex.Storages
{
    public class PresentationLibraryFactory : SingletonModelFactory<PresentationLibrary>
    {
        private const string _FILE_NAME = "presentation_list";

        public PresentationLibraryFactory([NotNull] IPersistentStorage storage) : base(storage)
        {
        }

        protected override string PersistentPath
        {
            get { return _FILE_NAME; }
        }
    }
}
