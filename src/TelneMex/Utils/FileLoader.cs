/*
 * Starts an asynchronous WWW request for a URI on a coroutine runner supplied by the caller. It
 * reports the outcome through exactly one of two callbacks: the finished request on success, or an
 * error message on failure.
 */
using System;
using System.Collections;
using System.IO;
using JetBrains.Annotations;

using UnityEngine;

namespace TelneMex.Utils
{
    /// <summary>
    ///     Загружает файлы из локальной файловой системы
    ///     Класс зависит от Monobehaviour.
    /// </summary>
    public class FileLoader
    {
        /// <summary>
        ///     Внешний поток выполнения для корутин, управляемый пользователем
        ///     класса
        /// </summary>
        private readonly Action<IEnumerator> _coroutineStarter;

        /// <summary>
        /// The coroutine runs on the given MonoBehaviour, so loading stops if that object's
        /// GameObject is deactivated or destroyed.
        /// </summary>
        public FileLoader([NotNull] MonoBehaviour behaviour)
        {
            _coroutineStarter = routine => behaviour.StartCoroutine(routine);
        }

        public FileLoader([NotNull] Action<IEnumerator> coroutineExecutionAction)
        {
            _coroutineStarter = coroutineExecutionAction;
        }

        public void LoadFile([NotNull] Uri uri, [NotNull] Action<WWW> succeedAction, [NotNull] Action<string> failedAction)
        {
            _coroutineStarter(LoadFileImpl(uri, succeedAction, failedAction));
        }

        private static IEnumerator LoadFileImpl(
            [NotNull] Uri uri,
            [NotNull] Action<WWW> succeedAction,
            [NotNull] Action<string> failedAction)
        {
            // AbsolutePath is percent-escaped, so it is unescaped before the existence check; for
            // example, a space arrives as %20.
            if (uri.IsFile && !File.Exists(WWW.UnEscapeURL(uri.AbsolutePath)))
            {
                failedAction("Sorry file '" + uri.AbsolutePath + "' doesn't exist.");
                yield break;
            }

            var request = new WWW(uri.AbsoluteUri);
            yield return request;

            // WWW signals failure through a non-empty error string, not an exception.
            if (string.IsNullOrEmpty(request.error))
            {
                succeedAction(request);
            }
            else
            {
                failedAction(request.error);
            }
        }
    }
}
