/*
 * Base data contract for synchronized objects: an ID plus a string-to-string bag of extra values.
 * Each key can be added once, read with an empty-string default and removed again.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fendalia.Plugin.Misc.S5SynchroCore.DTOs
{
	[System.Serializable]
	[DataContract(Name = "object")]
	public abstract class AbstractObjectDTO
	{
		[DataMember(Name = "MS5ID")]
		public System.Guid MS5ID { get; set; }

		[DataMember(Name = "CustomValues")]
		public Dictionary<string, string> CustomValues { get; set; }

		public AbstractObjectDTO()
		{
			CustomValues = new Dictionary<string, string>();
		}

		public void ResetCustomValue(string key)
		{
			if (string.IsNullOrEmpty(key)) { return; }

			CustomValues.Remove(key);
		}

		public string GetCustomValue(string key)
		{
			// A null key or a key that is not present yields an empty string.
			string str = "";
			if (key == null)
			{
				return str;
			}
			if (CustomValues.ContainsKey(key))
			{
				CustomValues.TryGetValue(key, out str);
			}
			return str;
		}

		public void SetCustomValue(string key, object value)
		{
			// A null value is ignored before the key is checked, so even an empty key does not
			// throw then. Otherwise the value is stored as its ToString(), so 5 becomes "5".
			if (value == null)
			{
				return;
			}
			if (string.IsNullOrEmpty(key))
			{
				throw new System.Exception(string.Format("Nelze přidat do {0}.CustomValues, klíč je null/prázdný.", GetType()));
			}
			// Existing keys are never overwritten; call ResetCustomValue first to replace a value.
			if (CustomValues.ContainsKey(key))
			{
				throw new System.Exception(string.Format("Nelze přidat do {0}.CustomValues, klíč již existuje-klíč:{1}, hodnota:{2}", GetType(), key, value));
			}
			CustomValues.Add(key, value.ToString());
		}

	}
}
