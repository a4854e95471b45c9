/*
 * Adds nothing to RepositoryItemViewModel; it only passes the breadcrumb title through.
 */
using Microsoft.AspNetCore.Html;

namespace Gallerel.WebClientCore.Models;

public class RepositoryIntegrationViewModel(string? breadcrumbPageTitle) : RepositoryItemViewModel(breadcrumbPageTitle) { }
