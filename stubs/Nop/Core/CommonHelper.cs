// Stand-in for the shop host's value conversion used by settings and generic attributes.
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Text.Json;

namespace Nop.Core;

public static partial class CommonHelper
{
    /// <summary>
    /// Converts a stored string to the given type: simple types through their type converter,
    /// lists of simple types from comma-separated text, anything else from JSON.
    /// </summary>
    public static object? To(string? value, Type destinationType)
    {
        if (value == null)
            return destinationType.IsValueType ? Activator.CreateInstance(destinationType) : null;

        var converter = TypeDescriptor.GetConverter(destinationType);
        if (converter.CanConvertFrom(typeof(string)) && destinationType != typeof(object))
            return converter.ConvertFromInvariantString(value);

        var itemType = ListItemType(destinationType);
        if (itemType != null)
        {
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType))!;
            foreach (var item in value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                list.Add(To(item, itemType));
            return list;
        }

        return JsonSerializer.Deserialize(value, destinationType);
    }

    public static T To<T>(string? value) => (T)To(value, typeof(T))!;

    /// <summary>
    /// The inverse of To: the text a value is stored as.
    /// </summary>
    public static string? ConvertToString(object? value)
    {
        if (value == null)
            return null;
        var type = value.GetType();
        var converter = TypeDescriptor.GetConverter(type);
        if (converter.CanConvertTo(typeof(string)) && converter.CanConvertFrom(typeof(string)))
            return converter.ConvertToInvariantString(value);
        if (ListItemType(type) != null)
            return string.Join(",", ((IEnumerable)value).Cast<object>().Select(item => Convert.ToString(item, CultureInfo.InvariantCulture)));
        return JsonSerializer.Serialize(value, type);
    }

    private static Type? ListItemType(Type type)
    {
        if (!type.IsGenericType || type.GetGenericArguments().Length != 1)
            return null;
        var itemType = type.GetGenericArguments()[0];
        var simple = itemType.IsPrimitive || itemType == typeof(string) || itemType == typeof(decimal) || itemType.IsEnum;
        return simple && typeof(IEnumerable).IsAssignableFrom(type) ? itemType : null;
    }
}
