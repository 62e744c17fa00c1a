/*
 * Obsolete alias of CmsEmailAttribute that adds no members and allows at most one use per member.
 */
using System;
using QuaraNo.Cms.Validation;

namespace QuaraNo.NawHelper;

[Obsolete("Replace with CmsEmailAttribute")]
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
public class NawEmailAttribute : CmsEmailAttribute;
