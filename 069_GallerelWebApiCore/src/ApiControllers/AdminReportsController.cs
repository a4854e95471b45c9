/*
 * Exposes an administrator-only GET endpoint that runs one named database report against a
 * caller-chosen server and database. The report name selects a single AdminReportsManager method
 * through a switch, and the result is wrapped in an ApiModel stamped with the elapsed time. An
 * unrecognised name falls through to null and produces a 404 that lists the accepted names.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model;
using System.Diagnostics;

namespace Gallerel.WebAPICore.ApiControllers
{
    [ApiController]
    [Route("api/AdminReports")]
    public class AdminReportsController : ControllerBase
    {
        /// <summary>
        /// Every report call goes through this injected manager.
        /// </summary>
        private readonly AdminReportsManager _adminReportsManager;

        public AdminReportsController(AdminReportsManager adminReportsManager)
        {
            _adminReportsManager = adminReportsManager;
        }

        [HttpGet]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiModel> Get(string report, string server, string database)
        {
            // Started before dispatch, so ExecutionTime covers the manager call as well as
            // building the ApiModel.
            Stopwatch sw = Stopwatch.StartNew();

            // The null default arm is how an unknown report name is detected below.
            var dbStatsResult = report switch
            {
                "indexes_not_in_index_fileGroup" => new ApiModel(
                    _adminReportsManager.Indexes_Not_In_Index_FileGroup(server, database), 1),
                "indexes_with_fragmentation_gt_10" => new ApiModel(
                    _adminReportsManager.Indexes_With_Fragmentation_Gt_10(server, database), 1),
                "last_backup_taken" => new ApiModel(
                    _adminReportsManager.Last_Backup_Taken(server, database), 1),
                "most_blocked_queries" => new ApiModel(
                    _adminReportsManager.Most_Blocked_Queries(server, database), 1),
                "most_expensive_queries" => new ApiModel(
                    _adminReportsManager.Most_Expensive_Queries(server, database), 1),
                "server_resources" => new ApiModel(
                    _adminReportsManager.Server_Resources(server, database), 1),
                "unused_indexes" => new ApiModel(
                    _adminReportsManager.Unused_Indexes(server, database), 1),
                "system_properties" => new ApiModel(
                    _adminReportsManager.System_Properties(server, database), 1),
                _ => null
            };

            if (dbStatsResult is not null)
            {
                // Whole milliseconds, so a report finishing in 0.8 ms records 0.
                dbStatsResult.ExecutionTime = sw.ElapsedMilliseconds;
                return Ok(dbStatsResult);
            }
            else
            {
                // The verbatim string keeps its line breaks and indentation. Keep this list in
                // step with the switch arms when adding a report.
                return NotFound(@"The report you are trying to run does not exist! 
                    The following reports are available 
                    1.'most_blocked_queries' 
                    2.'most_expensive_queries' 
                    3.'server_resources' 
                    4.'unused_indexes' 
                    5.'indexes_not_in_index_fileGroup' 
                    6.'indexes_with_fragmentation_gt_10'
                    7.'last_backup_taken'
                    8.'system_properties'");
            }
        }
    }
}
