using Fendalia.Nop.Utils.Logging;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.DTOs
{
    /// <summary>
    /// Zakladni objekt pro DTO
    /// </summary>
    [Serializable]
    [DataContract(Name = "object")]
    public abstract class AbstractObjectDTO
    {
        [DataMember(Name = "MS5ID")]
        public Guid MS5ID { get; set; }

        [DataMember(Name = "CustomValues")]
        public Dictionary<string, string> CustomValues { get; set; }

        public AbstractObjectDTO()
        {
            // Created here so the Get and Set methods never see a null dictionary.
            this.CustomValues = new Dictionary<string, string>();
        }

        /// <summary>
        /// Smaže hodnotu pro daný klíč tak, aby pak bylo možné vložit novou hodnotu
        /// </summary>
        /// <param name="key">klíč</param>
        public void ResetCustomValue(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }
            this.CustomValues.Remove(key);
        }

        /// <summary>
        /// Vrátí hodnotu daného klíče   
        /// </summary>
        /// <param name="key">klíč pro který chci získat hodnotu</param>
        /// <returns>Pokud klíč není v Dictionary pak prázdný řetězec</returns>
        public string GetCustomValue(string key)
        {
            // A missing or null key gives "" and never null.
            string value = "";
            if (key == null)
            {
                return value;
            }
            if (this.CustomValues.ContainsKey(key))
            {
                this.CustomValues.TryGetValue(key, out value);
            }
            return value;
        }

        /// <summary>
        /// Vloží hodnotu do dictionary s daným klíčem.
        /// </summary>
        /// <param name="key">klíč</param>
        /// <param name="value">hodnota, která bude n konec transformována pomoci metody .ToString()</param>
        /// <exception cref="Exception">Pokud je klíč null/prázdný nebo již existuje</exception>
        public void SetCustomValue(string key, object value)
        {
            // A null value is skipped silently, before the key is checked.
            if (value == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(key))
            {
                throw new Exception($"Nelze přidat do {this.GetType().ToString()}.CustomValues, klíč je null/prázdný.");
            }
            // Duplicate keys throw; call ResetCustomValue first to replace a value.
            if (this.CustomValues.ContainsKey(key))
            {
                throw new Exception($"Nelze přidat do {this.GetType().ToString()}.CustomValues, klíč již existuje-klíč:{key}, hodnota:{value.ToString()}");
            }
            this.CustomValues.Add(key, value.ToString());
        }
    }
}
