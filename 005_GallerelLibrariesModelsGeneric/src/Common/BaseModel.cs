namespace Gallerel.Libraries.Models.Generic.Common
{
    /// <summary>
    /// A single value handed to a template.
    /// </summary>
    public class BaseModel<T>
    {
        public BaseModel(T data)
        {
            Data = data;
        }

        public T Data { get; set; }
    }
}
