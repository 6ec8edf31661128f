namespace TelneMex.Models
{
    /// <summary>
    /// A stored model that knows the factory that keeps it.
    /// </summary>
    public interface IModel<TData>
    {
        IModelFactory<TData> ModelFactory { get; set; }
    }
}
