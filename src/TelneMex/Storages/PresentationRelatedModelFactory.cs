/*
 * Serves as the base for models kept once per presentation. Each model is stored at
 * PresentationPath/uid/DataPath and carries its uid. Get loads the model from that path, or
 * returns a new unsaved instance when storage reports no exception. It calls failed only when
 * reading threw an exception.
 */
using System;
using System.IO;

using JetBrains.Annotations;

using TelneMex.Models;

namespace TelneMex.Storages
{
    public abstract class PresentationRelatedModelFactory<TData> : ModelBasicFactory<TData>
        where TData : class, IUniqueModel<TData>, new()
    {
        protected PresentationRelatedModelFactory([NotNull] IPersistentStorage storage) : base(storage)
        {
        }

        public TData Create([NotNull] string uid)
        {
            TData data = Activator.CreateInstance<TData>();
            data.ModelFactory = this;
            data.UniqueIdentifier = uid;
            return data;
        }

        private string GetPresentationPath(string uid)
        {
            // Example: uid "p1" with DataPath "brief" gives
            // Path.Combine(Path.Combine(PresentationPath, "p1"), "brief").
            return Path.Combine(Path.Combine(Storage.PresentationPath, uid), DataPath);
        }

        public override void Put(TData data, Action<bool> callback = null)
        {
            PutData(data, GetPresentationPath(data.UniqueIdentifier), callback);
        }

        public void Get([NotNull] string uid, [NotNull] Action<TData> succeed, [CanBeNull] Action failed = null)
        {
            GetData(GetPresentationPath(uid), data =>
            {
                // The uid is reassigned from the request, so the returned model always matches the
                // path it was loaded from.
                data.UniqueIdentifier = uid;
                succeed(data);
            }, objectExist =>
            {
                if (!objectExist)
                {
                    // A fresh model is returned but not written; a later Put is needed to persist
                    // it.
                    succeed(Create(uid));
                }
                else if (null != failed)
                {
                    failed();
                }
            });
        }

        protected abstract string DataPath { get; }
    }
}
