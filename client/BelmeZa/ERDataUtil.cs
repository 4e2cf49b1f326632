/*
 * Turns an enum value into the RData stored in its ERDataAttribute, or returns null when the
 * member has no such attribute.
 */
using System;
using BelmeZa.Extension.Dotnet;

namespace BelmeZa
{
    public static class ERDataUtil
    {
        public static RData ToRData(this Enum aEnumeration)
        {
            var lAttribute = aEnumeration.GetAttributeExt<ERDataAttribute>();
            return lAttribute == null ? null : lAttribute.mRData;
        }
    }
}
