/*
 * Binds int values leniently. When no value with the model name exists, no result is set. When a
 * value exists but does not parse as an int, including an empty one, the model becomes
 * int.MaxValue rather than failing binding.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System;
using System.Threading.Tasks;

namespace Gallerel.WebClientCore.ModelBinder
{
	public class SafeIntegerModelBinder : IModelBinder
	{
		public Task BindModelAsync(ModelBindingContext bindingContext)
		{
			ArgumentNullException.ThrowIfNull(bindingContext, nameof(bindingContext));

			var modelName = bindingContext.ModelName;

			// Try to fetch the value of the argument by name
			var valueProviderResult = bindingContext.ValueProvider.GetValue(modelName);

			if (valueProviderResult == ValueProviderResult.None)
			{
				return Task.CompletedTask;
			}

			// Check if the value can be converted to int; otherwise, set max
			if (!int.TryParse(valueProviderResult.FirstValue, out var intValue))
			{
				// For example, "abc" or "99999999999" both bind as 2147483647.
				intValue = int.MaxValue;
			}

			bindingContext.Result = ModelBindingResult.Success(intValue);
			return Task.CompletedTask;
		}
	}
}
