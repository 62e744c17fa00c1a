/*
 * Parameterless marker attribute that can be placed only on properties.
 */
using System;

namespace QuaraNo.NawHelper.Common
{
    [AttributeUsage(AttributeTargets.Property)]
    public class NawMergeReferenceFieldAttribute : Attribute
    {
        public NawMergeReferenceFieldAttribute()
        {
        }
    }
}
