/*
 * Paging and ID criteria sent as the POST body by the filtered Get and GetSingle calls.
 */
using System;

namespace Fendalia.Plugin.Misc.S5SynchroCore.DTOs
{
	public class Filter
	{
		public Guid? MS5ID { get; set; }
		public int? Take { get; set; }
		public int? Skip { get; set; }

		public Filter()
		{
			Take = null;
			Skip = 0;
		}


		public Filter(int? take, int? skip, Guid? mS5ID = null)
		{
			// Take and Skip are only set as a pair: new Filter(10, null) leaves both null, unlike
			// the parameterless constructor, which sets Skip to 0.
			if (take.HasValue && skip.HasValue)
			{
				this.Take = take;
				this.Skip = skip;
			}

			MS5ID = mS5ID;
		}
	}
}
