/*
 * Serves as the base for models stored once, at a single fixed PersistentPath that Put overwrites.
 * Get returns the stored model. When storage reports no exception, Get returns a new default
 * instance instead, and it calls failed only when reading threw an exception.
 */
using System;

using JetBrains.Annotations;

using TelneMex.Models;

namespace TelneMex.Storages
{
    public abstract class SingletonModelFactory<TData> : ModelBasicFactory<TData>
        where TData : class, IModel<TData>, new()
    {
        protected SingletonModelFactory([NotNull] IPersistentStorage storage) : base(storage)
        {
        }

        private TData Create()
        {
            TData data = Activator.CreateInstance<TData>();
            data.ModelFactory = this;
            return data;
        }

        public override void Put(TData data, Action<bool> callback = null)
        {
            PutData(data, PersistentPath, callback);
        }

        public void Get([NotNull] Action<TData> succeed, [CanBeNull] Action failed = null)
        {
            GetData(PersistentPath, succeed, objectExist =>
            {
                if (!objectExist)
                {
                    // The created model has this factory set but is not saved until Put runs.
                    succeed(Create());
                }
                else if (null != failed)
                {
                    failed();
                }
            });
        }

        protected abstract string PersistentPath { get; }
    }
}
