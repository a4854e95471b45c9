/*
 * Edit card for filter groups, carrying two flags, IsRestriction and IsPostGroup.
 */
using Gallerel.WebClientCore.Models.Cards.Contracts;


namespace Gallerel.WebClientCore.Models.Cards;

public class FilterGroupsCard : EditCard
{
    public bool IsRestriction { get; set; }
    
    public bool IsPostGroup { get; set; }
}
