/*
 * Line styles for BPM connectors, numbered from 0 in declaration order.
 */
namespace Gallerel.Libraries.Model.Config
{
    public enum BPMConnectorStyle
    {
        Arrow,
        DottedArrow,
        Line,
        DottedLine,
        StraightArrow,
        StraightDottedArrow,
        
        HoverArrow,
        StraightHoverArrow,
    }
}
