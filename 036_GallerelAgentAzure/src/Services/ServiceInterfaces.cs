namespace Gallerel.Agent.Azure.Services;

// The interfaces these services declare; nothing calls a service through them.
public interface IFilterService;
public interface IFileService;
public interface IFileCompressionService;
public interface IStorageEvaluationService;
