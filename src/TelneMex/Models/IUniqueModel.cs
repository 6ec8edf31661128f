namespace TelneMex.Models
{
    /// <summary>
    /// A stored model kept once per unique identifier.
    /// </summary>
    public interface IUniqueModel<TData> : IModel<TData>
    {
        string UniqueIdentifier { get; set; }
    }
}
