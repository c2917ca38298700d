/*
 * Reply of the API's TestConnection endpoint, read by WebBaseApiCaller.TestConnection. Each
 * DataMember name sets the field name in the data contract.
 */
using System.Runtime.Serialization;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.DTOs
{
    [DataContract(Name = "connectionTest")]
    public class ConnectionTestDTO : AbstractObjectDTO
    {
        [DataMember(Name = "Connected")]
        public string Connected { get; set; }

        [DataMember(Name = "agendaName")]
        public string AgendaName { get; set; }

        [DataMember(Name = "oLAPName")]
        public string OLAPDatabaseName { get; set; }
    }
}
