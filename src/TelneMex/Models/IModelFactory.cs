using System;

namespace TelneMex.Models
{
    public interface IModelFactory<TData>
    {
        /// <summary>
        /// Stores the model; the callback gets true on success.
        /// </summary>
        void Put(TData data, Action<bool> callback = null);
    }
}
