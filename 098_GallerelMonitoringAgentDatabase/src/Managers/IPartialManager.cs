using System.Collections.Generic;
using Newtonsoft.Json;
using Gallerel.MonitoringAgent.Database.Models;

namespace Gallerel.MonitoringAgent.Database.Managers
{
  /// <summary>
  /// Implemented by managers whose settings come from a partial section of the database settings
  /// file; the source is read as a plain list of ResourcesApplications first, so the typed partial
  /// classes can be built from it afterwards, since typed configuration would otherwise be lost on
  /// deserialization.
  /// </summary>
  public interface IPartialManager
  {
    /// <summary>
    /// List of Resources used in deserialization of Database Settings File for different partial
    /// classes to GetSource if needed.
    ///
    /// Skapande av ett service request innehåller en partialklass med typen av configuration.
    /// P.g.a att typerna blir typade blir json att detta inte serializeras vid Deserialize av
    /// Source.
    ///
    /// Vi deserialiserar json source till en lista av klassen Resource och
    /// kan därefter instansiera typade klasserna.
    /// </summary>
    /// <remarks>
    ///     Inget databaskall innehålla mer än 1 resource med den applikations operation som
    ///     efterfrågas. Exempelvis DTAMANAGER i BizTalk eller AGENT i SQL Server.
    ///     Därmed blir det tillräckligt att enbart titta på Application level.
    /// </remarks>
    List<ResourcesApplications> GetPartialSource();
  }
}
