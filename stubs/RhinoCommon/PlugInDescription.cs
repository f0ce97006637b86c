// Stand-in for Rhino's RhinoCommon, written from the plug-in's calls: the plug-in description attribute.
using System;

namespace Rhino.PlugIns
{
    public enum DescriptionType
    {
        Email = 2, Organization = 5
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class PlugInDescriptionAttribute : Attribute
    {
        public PlugInDescriptionAttribute(DescriptionType descriptionType, string value)
        {
        }
    }
}
