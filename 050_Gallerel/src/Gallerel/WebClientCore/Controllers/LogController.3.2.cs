/*
 * Declares a nested holder of paging limits, a flow search and grouping values, with no logic of
 * its own.
 */
using CsvHelper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Model.Api.v4.FlowSearch;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebClientCore.Exceptions;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace Gallerel.WebClientCore.Controllers
{
    // PrintInfo moved out of LogController.FlowSearch.cs: repeat of LogController.PrintInfo in LogController.Helpers.cs.
    public partial class LogController
    {
        /// <summary>
        /// With no access modifier this nested class is private to LogController.
        /// </summary>
        class PrintInfo
        {
            public int PageSize { get; set; }
            public long MaxNumberOfItemsToDownload { get; set; }
            public FlowSearchJson FlowSearchJson { get; set; }
            public int logViewId { get; set; }
            /// <summary>
            /// Nullable, so it stays null when unset, while the int and long members default to 0.
            /// </summary>
            public long? groupNumber { get; set; }
            public string groupByValuesJson { get; set; }
        }
    }
}
