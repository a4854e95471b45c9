/*
 * Sort direction as a two-value enum, ascending or descending.
 */
namespace Gallerel.Agent.MessageQueue.Models;
public enum Order { ASC, DESC }
