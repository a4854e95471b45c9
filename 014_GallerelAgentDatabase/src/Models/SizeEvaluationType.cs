/*
 * Two units for a size evaluation: Percent is 0, which is also the default, and Megabyte is 1.
 */
namespace Gallerel.Agent.Database.Models;

public enum SizeEvaluationType
{
    Percent, //0_ percent
    Megabyte //1_Megabyte
}
