/*
 * Makes a decorated property required only while another property on the same object, named by
 * Method, holds true. IsValid first maps the context's display name back to a property name, then
 * reads the condition property by reflection and checks the decorated value for null. It returns
 * null for success and a ValidationResult with a message when the value is missing or when the
 * condition property is absent or not a boolean.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Gallerel.Libraries.Model.Validation
{
    public class RequiredIf : ValidationAttribute
    {
        /// <summary>
        /// Name of the condition property, looked up by reflection on the validated instance at
        /// each validation.
        /// </summary>
        public string Method { get; set; }

        public RequiredIf(string field)
        {
            Method = field;
        }

        protected override System.ComponentModel.DataAnnotations.ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var instance = validationContext.ObjectInstance;
            var displayName = validationContext.DisplayName;

            // The context may carry a display name instead of the property name, so it is mapped
            // back through DisplayAttribute, falling back to MemberName, then DisplayName itself.
            var propertyName = instance.GetType().GetProperties()
                .Where(p => p.GetCustomAttributes(false).OfType<DisplayAttribute>()
                    .Any(a => a.Name == displayName))
                .Select(p => p.Name).FirstOrDefault();

            if (propertyName == null)
                propertyName = validationContext.MemberName ?? displayName;

            var property = instance.GetType().GetProperty(propertyName);

            if (property.GetCustomAttributes(typeof(RequiredIf), false).SingleOrDefault() is RequiredIf)
            {
                var field = instance.GetType().GetProperty(Method);

                if (field != null)
                {
                    // A null condition, including an unset bool?, fails this pattern and yields
                    // the 'is not a boolean' result rather than passing.
                    if (field.GetValue(instance, null) is Boolean conditionMet)
                    {
                        if (conditionMet)
                        {
                            // Only null counts as missing, so an empty string or zero passes while
                            // the condition is true.
                            if (property.GetValue(instance, null) == null)
                            {
                                return new ValidationResult("'" + displayName + "' is required.");
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        var validationResult = new ValidationResult("Property '" + Method + "' is not a boolean.");
                        return validationResult;
                    }
                }
                else
                { 
                    var validationResult = new ValidationResult("Property '" + Method + "' does not exist.");
                    return validationResult;
                }
                
            }
            return null;
        }
    }
}
