/*
 * Supplies SafeIntegerModelBinder for non-nullable int models only. Returning null for int? and
 * every other type lets the remaining providers bind them.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Gallerel.WebClientCore.ModelBinder
{
    public class SafeIntegerModelBinderProvider : IModelBinderProvider
    {
        public IModelBinder GetBinder(ModelBinderProviderContext context)
        {
            if (context.Metadata.ModelType == typeof(int))
            {
                return new SafeIntegerModelBinder();
            }
            return null;
        }
    }
}
