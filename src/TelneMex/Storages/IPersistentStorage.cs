using System;

using JetBrains.Annotations;

namespace TelneMex.Storages
{
    /// <summary>
    /// Keeps models at paths relative to <see cref="RootPath"/>.
    /// </summary>
    public interface IPersistentStorage
    {
        /// <summary>
        /// Absolute folder of all stored data.
        /// </summary>
        [NotNull]
        string RootPath { get; }

        /// <summary>
        /// Storage path (relative to <see cref="RootPath"/>) of the presentation folders.
        /// </summary>
        [NotNull]
        string PresentationPath { get; }

        /// <summary>
        /// Absolute folder of the presentation folders.
        /// </summary>
        [NotNull]
        string PresentationRootPath { get; }

        void Put<T>([NotNull] T data, [NotNull] string path, [NotNull] Action success, [NotNull] Action<string, Exception> fail);

        /// <summary>
        /// A missing entry fails with a message and no exception; an unreadable one with its exception.
        /// </summary>
        void Get<T>([NotNull] string path, [NotNull] Action<T> success, [NotNull] Action<string, Exception> fail);
    }
}
