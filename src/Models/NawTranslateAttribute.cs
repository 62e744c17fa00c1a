/*
 * Display-name attribute for properties and fields whose resource type is set to NawTranslation,
 * with an optional key.
 */
using QuaraNo.Common.Localization;
using QuaraNo.NawHelper.Resources;

namespace QuaraNo.NawHelper.Models
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class NawTranslateAttribute : CommonDisplayNameAttribute
    {
        public NawTranslateAttribute()
        {
            ResourceType = typeof(NawTranslation);
        }

        /// <summary>
        /// Chains to this() so ResourceType is set too.
        /// </summary>
        public NawTranslateAttribute(string Name) : this()
        {
            this.Name = Name;
        }
    }
}
