// Custom field type ids as stored (1 text, 2 file: see the custom value modal and 068 CustomValuesExtension).
namespace Gallerel.WebClientCore.Services
{
    public enum CustomFieldTypes
    {
        Text = 1,
        File = 2
    }
}
