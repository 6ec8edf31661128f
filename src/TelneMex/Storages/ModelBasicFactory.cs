/*
 * Serves as the base for factories that store models through an IPersistentStorage. It turns the
 * storage's success and error callbacks into simple results and logs any errors. PutData reports
 * true or false to an optional callback. GetData attaches this factory to each loaded model and
 * tells the failure handler whether an exception occurred, which subclasses use to tell a missing
 * object apart from a failed read.
 */
using System;

using JetBrains.Annotations;

using UnityEngine;

using TelneMex.Models;
using Object = UnityEngine.Object;

namespace TelneMex.Storages
{
    public abstract class ModelBasicFactory<TData> : IModelFactory<TData>
    where TData : class, IModel<TData>
    {
        public IPersistentStorage Storage { get; private set; }

        protected ModelBasicFactory([NotNull] IPersistentStorage storage)
        {
            Storage = storage;
        }

        protected void PutData([NotNull] TData data, [NotNull] string path, Action<bool> callback = null)
        {
            // The callback is optional; without one, a failure is only logged.
            Storage.Put(data, path, () =>
            {
                if (null != callback)
                {
                    callback.Invoke(true);
                }
            }, (message, exception) => {
                WriteLog(message, exception);
                if (null != callback)
                {
                    callback.Invoke(false);
                }
            });
        }

        protected void GetData([NotNull] string path, [NotNull] Action<TData> succeed, [NotNull] Action<bool> failed)
        {
            Storage.Get<TData>(path, result =>
            {
                // Each loaded model gets this factory so it can later be saved through it.
                result.ModelFactory = this;
                succeed.Invoke(result);
            }, (message, exception) => {
                WriteLog(message, exception);
                // Passes true when storage returned an exception and false when it reported only a
                // message. Subclasses treat false as meaning nothing is stored yet.
                failed.Invoke(null != exception);
            });
        }

        private static void WriteLog(string message, Exception exception)
        {
            // A message that comes with an exception is logged as an error; a message without one
            // is logged as a warning.
            if (null != exception)
            {
                Debug.LogError(message);
                Debug.LogException(exception);
            }
            else
            {
                Debug.LogWarning(message);
            }
        }

        public abstract void Put(TData data, Action<bool> callback = null);
    }
}
