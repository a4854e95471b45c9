/*
 * Layout containers for fields; lowercase names give lowercase text forms.
 */
namespace Gallerel.Libraries.Models.Generic.AutoFields.Types
{
	public enum ContainerType
	{
		tab,
		accordion
	}
}
