/*
 * Supplies the strings the time interval form uses. Element ids derive from BaseId, so "new" gives
 * "newQuantity" and "newTimeIntervalForm". The remaining properties are AngularJS scope
 * expressions for the model, the helper and the validated state.
 */
namespace Gallerel.WebClientCore.Models.Parts;
public class TimeIntervalFormPart
{
	public string FormName
	{
		get
		{
			return $"{BaseId}TimeIntervalForm";
		}
	}

	public string BaseId { get; set; } = string.Empty;

	public string QuantityId
	{
		get
		{
			return $"{BaseId}Quantity";
		}
	}

	public string NgModel { get; set; } = "timeInterval";

	public string Helper { get; set; } = "timeIntervalEditor";

	public string UnitId
	{
		get
		{
			return $"{BaseId}Unit";
		}
	}

    public string DescriptionId
    {
        get
        {
            return $"{BaseId}Description";
        }
    }

	public string NgValidated { get; set; } = "!pristine";
}
