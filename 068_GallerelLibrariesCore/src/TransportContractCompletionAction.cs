/*
 * Completion outcomes; AlreadyComplete is zero and so the default value.
 */
namespace Gallerel.Libraries.Core;

public enum TransportContractCompletionAction
{
  AlreadyComplete = 0,
  Completed = 1,
  Created = 2
}
