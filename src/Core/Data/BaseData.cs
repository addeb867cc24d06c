/*
 * Declares the common base for data objects, whose cacheable flag CacheAttr reads before reusing a
 * stored value. It also declares a property-only attribute that carries per-property options: a
 * key name, a format string, and switches for loading, converting, preventing overwrite and
 * ignoring null.
 */
using System;

namespace Core.Data
{
    /// <summary>
    /// BaseData
    /// </summary>
    public abstract class BaseData
    {
        #region PROPERTIES
        /// <summary>
        /// When false, CacheAttr.value discards its stored result and calls its loader again on
        /// every access.
        /// </summary>
        public virtual bool cacheable { get; set; }
        #endregion
    }

    /// <summary>
    /// AutoConvertAttribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AutoConvertAttribute : Attribute
    {
        #region FIELDS
        public string keyName;
        public bool preventCover;
        public bool ignoreNull;
        public bool autoLoad;
        public bool autoConvert;
        public string format;
        #endregion

        public AutoConvertAttribute(string keyName = null, bool autoLoad = true, bool autoConvert = true, bool preventCover = true, bool ignoreNull = false, string format = "")
        {
            this.keyName = keyName;
            this.preventCover = preventCover;
            this.ignoreNull = ignoreNull;
            this.format = format;

            this.autoLoad = autoLoad;
            this.autoConvert = autoConvert;
        }
    }
}
