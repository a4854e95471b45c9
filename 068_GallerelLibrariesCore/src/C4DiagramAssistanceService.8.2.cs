namespace Gallerel.Libraries.Core;

using Gallerel.Libraries.Core.Interfaces;

public partial class C4DiagramAssistanceService : IC4DiagramAssistanceService
{
}
