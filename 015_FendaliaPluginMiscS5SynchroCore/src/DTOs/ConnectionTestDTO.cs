/*
 * Shape of the TestConnection reply. Newtonsoft honours the DataMember names, so the JSON keys are
 * Connected, agendaName and oLAPName rather than the property names.
 */
using System.Runtime.Serialization;

namespace Fendalia.Plugin.Misc.S5SynchroCore.DTOs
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
