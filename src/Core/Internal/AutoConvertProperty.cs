using System;
using System.Linq;
using System.Reflection;
using Core.Data;

namespace Core.Internal
{
    /// <summary>
    /// A property marked [AutoConvert], with the JSON key it maps to: keyName, or the property's
    /// name when keyName is null.
    /// </summary>
    public class AutoConvertProperty
    {
        public PropertyInfo info;
        public AutoConvertAttribute attr;

        public string key { get { return attr.keyName ?? info.Name; } }

        public static AutoConvertProperty[] of(Type type)
        {
            return type.GetProperties()
                .Where(p => p.IsDefined(typeof(AutoConvertAttribute), true))
                .Select(p => new AutoConvertProperty { info = p, attr = p.GetCustomAttribute<AutoConvertAttribute>(true) })
                .ToArray();
        }
    }
}
