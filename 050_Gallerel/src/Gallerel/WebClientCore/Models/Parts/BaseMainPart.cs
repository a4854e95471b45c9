/*
 * An empty class with a parameterless primary constructor; it holds no state.
 */
using Microsoft.AspNetCore.Html;

namespace Gallerel.WebClientCore.Models.Parts;

public class BaseMainPart()
{
    
}
