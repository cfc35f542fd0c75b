/*
 * Declares an empty attribute that may be placed on any kind of target and holds no data.
 */
using System;

namespace DipendenteAppCross.Core.Annotations
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}
