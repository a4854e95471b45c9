/*
 * Formatting helpers for log audit pages: one turns an audit's Created time into one bound of a
 * twelve-hour window around it, the other writes the HTML summary line for a search result count.
 */
using Microsoft.AspNetCore.Html;

using Gallerel.Libraries.Model.Log;
using Gallerel.WebClientCore.Models;

using System;

namespace Gallerel.WebClientCore.Extensions
{
    public static class LogAuditExtension
    {
        public static string LogDateTimeCorrelation(this LogAudit result, bool isFrom)
        {
            if (isFrom)
            {
                // isFrom true gives the lower bound six hours back; the 'u' pattern drops
                // fractions, so 10:30:45.123 becomes 04:30:45Z.
                return result.Created.Add(new TimeSpan(-6, 0, 0)).ToString("u");
            }

            return result.Created.Add(new TimeSpan(6, 0, 0)).ToString("u");
        }

        public static HtmlString SearchResultsCount(this LogAuditSearchResultViewModel viewModel)
        {
            var itemName = "Log Audit" + (viewModel.TotalNumberOfItemsAvailable == 1L ? "" : "s");
            string html;

            if (viewModel.TotalNumberOfItemsAvailable > 0L)
            {
                // Pages are rounded up: 45 items at 20 per page give ceil(2.25) = 3.
                var numberOfPages = (int)Math.Ceiling((float)viewModel.TotalNumberOfItemsAvailable / (float)viewModel.NumberOfItems);
                html = $"<p class=\"description\">{viewModel.TotalNumberOfItemsAvailable} {itemName} found. Showing {viewModel.NumberOfItemsFound} of {viewModel.TotalNumberOfItemsAvailable} {itemName}, on page {viewModel.Page} of {numberOfPages}</p>";
            }
            else
            {
                html = "<p class=\"description\">0 " + itemName + " found</p>";
            }

            return new HtmlString(html);
        }
    }
}
