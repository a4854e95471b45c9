using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Gallerel.WebClientCore.ModelBinder;

/// <summary>
/// Custom model binder provider that wraps int model binding with safe error handling.
/// </summary>
public class SafeIntegerModelBinderProvider : IModelBinderProvider
{
  public IModelBinder GetBinder(ModelBinderProviderContext context)
  {
    // Matches int only; for int? and other types, returning null lets the next provider choose.
    if (context.Metadata.ModelType == typeof(int))
    {
      return new SafeIntegerModelBinder();
    }

    return null;
  }
}

/// <summary>
/// Custom model binder for integer values that returns int.MaxValue on parse failure
/// instead of throwing validation errors.
/// </summary>
public class SafeIntegerModelBinder : IModelBinder
{
  public Task BindModelAsync(ModelBindingContext bindingContext)
  {
    ArgumentNullException.ThrowIfNull(bindingContext);

    var modelName = bindingContext.ModelName;
    var valueProviderResult = bindingContext.ValueProvider.GetValue(modelName);

    // With no value under this name, Result stays unset.
    if (valueProviderResult == ValueProviderResult.None)
    {
      return Task.CompletedTask;
    }

    // Unparseable text binds as 2147483647 with no model-state error; "abc", "" and "3000000000"
    // (overflow) all do.
    if (!int.TryParse(valueProviderResult.FirstValue, out var value))
    {
      value = int.MaxValue;
    }

    bindingContext.Result = ModelBindingResult.Success(value);
    return Task.CompletedTask;
  }
}
