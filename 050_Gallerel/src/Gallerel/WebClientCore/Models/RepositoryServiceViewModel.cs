/*
 * Adds nothing to RepositoryItemViewModel; it only passes the breadcrumb title through.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Models;

public class RepositoryServiceViewModel(string? breadcrumbPageTitle) : RepositoryItemViewModel(breadcrumbPageTitle) { }
