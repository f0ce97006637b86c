// Stand-in for Rhino's RhinoCommon, written from the plug-in's calls: the plug-in description attribute.
using System;

namespace Rhino.PlugIns
{
    public enum DescriptionType
    {
        Address, Country, Email, Phone, Fax, Organization, UpdateUrl, WebSite, Icon
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class PlugInDescriptionAttribute : Attribute
    {
        public PlugInDescriptionAttribute(DescriptionType descriptionType, string value)
        {
            DescriptionType = descriptionType;
            Value = value;
        }

        public DescriptionType DescriptionType { get; }

        public string Value { get; }
    }
}
