using JetBrains.Annotations;

using TelneMex.Storages;

namespace TelneMex
{
    /// <summary>
    /// Application wide settings.
    /// </summary>
    public static class Configuration
    {
        private static readonly IPersistentStorage _defaultStorage = new FilePersistentStorage();

        /// <summary>
        /// The storage every model factory reads and writes through.
        /// </summary>
        [NotNull]
        public static IPersistentStorage DefaultStorage
        {
            get { return _defaultStorage; }
        }
    }
}
